/*
 * Builds triangle meshes for an open square tube and a capped cylinder, and converts them to a
 * flat Mesh. A face stores three Vertex references, and GetMesh turns each reference into an
 * integer through the vertex's Index, so the builders number every vertex with its slot in vList.
 * Bar and Cylinder collect vertices ring by ring in ArrayLists, join neighbouring rings with pairs
 * of triangles, then copy both lists into the inherited arrays. Cylinder takes its ring shape from
 * the shared MyElement.myCircle and also fills keyPoints and lines.
 */
using System;
using System.Linq;

namespace MyGeometry
{
    public class Vertex
    {
        int index;
        Vector3d pos; // position
        System.Collections.ArrayList adjV; // adjacent vertices 

        public Vertex() { Pos = new Vector3d(); AdjV = new System.Collections.ArrayList(); }
        public Vertex(double x, double y, double z) { Pos = new Vector3d(x, y, z); AdjV = new System.Collections.ArrayList(); }
        public Vertex(Vector3d v) { Pos = new Vector3d(v); AdjV = new System.Collections.ArrayList(); }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public Vector3d Pos
        {
            get { return pos; }
            set { pos = value; }
        }

        public System.Collections.ArrayList AdjV
        {
            get { return adjV; }
            set { adjV = value; }
        }
    }


    public class Face
    {
        int index;
        Vertex[] vertices;

        public Face()
        {
            // Three slots, so every face made here is a triangle.
            vList = new Vertex[3];
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public Vertex[] vList
        {
            get { return vertices; }
            set { vertices = value; }
        }
    }


    public class Polyhedron
    {
        public Vertex[] vList = null;
        public Face[] fList = null;
        /// <summary>
        /// Cylinder fills this with the vList indices of its bottom and top rings.
        /// </summary>
        public System.Collections.Generic.List<int> keyPoints = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Endpoint pairs: elements 2k and 2k+1 are the two ends of segment k.
        /// </summary>
        public Vector3d[] lines = new Vector3d[0];

        public Polyhedron()
        {
            vList = new Vertex[0];
            fList = new Face[0];
        }

        /// <summary>
        /// Writes x, y, z for each vertex and three vertex Index values for each face. The face
        /// integers are correct only when each vertex's Index equals its slot in vList, as Bar and
        /// Cylinder set up. For 66 vertices and 128 faces this gives 198 doubles and 384 ints.
        /// </summary>
        public MyGeometry.Mesh GetMesh()
        {
            System.Collections.ArrayList points = new System.Collections.ArrayList();
            System.Collections.ArrayList faces = new System.Collections.ArrayList();

            int i = 0;
            for (; i < vList.Count(); i++)
            {
                for (int k = 0; k < 3; k++)
                    points.Add(vList[i].Pos[k]);
            }

            i = 0;
            for (; i < fList.Count(); i++)
            {
                for (int k = 0; k < 3; k++)
                    faces.Add(fList[i].vList[k].Index);
            }

            Mesh pData = new Mesh(points, faces);

            return pData;
        }

        /// <summary>
        /// Returns a new array holding the same elements, so resizing or reassigning the result
        /// leaves lines as it was.
        /// </summary>
        public Vector3d[] GetLines()
        {
            Vector3d[] myLines = new Vector3d[lines.Count()];
            for (int i = 0; i < lines.Count(); i++)
                myLines[i] = lines[i];

            return myLines;
        }
    }

    public class Bar: Polyhedron
    {
        /// <summary>
        /// Open tube of side 1 centred on the z axis, running from z = 0 to z = 1, with no end
        /// caps. Each ring walks the four sides counterclockwise from (0.5, 0.5), with level points
        /// per side, so a ring has numsec points. For level = 1: numrow = 3, numsec = 4, dz = 1/3,
        /// each ring is the four corners, and the tube has 16 vertices and 24 faces.
        /// </summary>
        public Bar(int level)
        {
            System.Collections.ArrayList vList = new System.Collections.ArrayList();
            System.Collections.ArrayList fList = new System.Collections.ArrayList();

            int numrow = 3 * level;
            int numsec = 4 * level;
            double dz = 1 / (double)(numrow);
            double dr = 1 / (double)(level);

            for (int i = 0; i < numrow+1; i++)
            {
                for (int j = 0; j < level; j++)
                    vList.Add(new Vertex(0.5 - j * dr, 0.5, i * dz));
                for (int j = 0; j < level; j++)
                    vList.Add(new Vertex(-0.5, 0.5 - j * dr, i * dz));
                for (int j = 0; j < level; j++)
                    vList.Add(new Vertex(-0.5 + j * dr, -0.5, i * dz));
                for (int j = 0; j < level; j++)
                    vList.Add(new Vertex(+0.5, -0.5 + j * dr, i * dz));
            }

            // Index must equal the list slot because GetMesh writes faces through Index.
            for (int i = 0; i < vList.Count; i++)
            {
                ((Vertex)vList[i]).Index = i;
            }

            // Vertex (i, j) sits at i * numsec + j. The cell between rings i and i+1 becomes faces
            // 2k and 2k+1, where k = i * numsec + j. (j + 1) % numsec sends the last column back
            // to column 0, which closes the ring.
            for (int i=0; i<numrow; i++)
            {
                for (int j=0; j<numsec; j++)
                {
                    fList.Add(new Face());
                    fList.Add(new Face());

                    ((Face)fList[2 * (i * numsec + j)]).vList[0] = (Vertex)vList[i * numsec + j];
                    ((Face)fList[2 * (i * numsec + j)]).vList[1] = (Vertex)vList[(i + 1) * numsec + (j + 1) % numsec];
                    ((Face)fList[2 * (i * numsec + j)]).vList[2] = (Vertex)vList[(i + 1) * numsec + j];

                    ((Face)fList[2 * (i * numsec + j) + 1]).vList[0] = (Vertex)vList[i * numsec + j];
                    ((Face)fList[2 * (i * numsec + j) + 1]).vList[1] = (Vertex)vList[i * numsec + (j+1) % numsec];
                    ((Face)fList[2 * (i * numsec + j) + 1]).vList[2] = (Vertex)vList[(i + 1) * numsec + (j + 1) % numsec];
                }
            }

            // The locals with the same names hide the fields, so the this. prefix is needed to
            // reach them.
            this.vList = new Vertex[vList.Count];
            this.fList = new Face[fList.Count];
            for (int i = 0; i < vList.Count; i++)
                this.vList[i] = (Vertex)vList[i];

            for (int i = 0; i < fList.Count; i++)
                this.fList[i] = (Face)fList[i];
        }

    }

    public class Cylinder : Polyhedron
    {
        public int numrow = 0, numsec = 0;
        /// <summary>
        /// Closed cylinder from z = -0.5 to z = 0.5. Its cross-section is the current point set of
        /// MyElement.myCircle, so a Transform applied to that shared circle shows up here, and
        /// numsec follows its nSamples. For level = 1 and the default 16-point circle: 4 rings of
        /// 16 give 64 vertices, plus 2 centres makes 66; 96 side faces plus 32 cap faces makes 128.
        /// </summary>
        public Cylinder(int level)
        {
            System.Collections.ArrayList vList = new System.Collections.ArrayList();
            System.Collections.ArrayList fList = new System.Collections.ArrayList();

            numrow = 3 * level; numsec = MyElement.myCircle.nSamples;
            double dh = 1 / (double)(numrow),
                   r = MyElement.myCircle.radius;
            double theta = 2 * Math.PI / numsec;
            double z = -0.5;

            int count = 0;
            int nRow_plus1 = numrow + 1;
            for (int i=0; i<nRow_plus1; i++)
            {
                for (int j=0; j<numsec; j++)
                {
                    double x = MyElement.myCircle.points[j].x;
                    double y = MyElement.myCircle.points[j].y;

                    vList.Add(new Vertex(x, y, z + i * dh));
                    count++;
                }

                // After ring i, count is (i + 1) * numsec, so start is i * numsec, the first index
                // of that ring.
                if (i == 0 || i == numrow)
                {
                    int start = count - numsec;
                    for (int j = 0; j < numsec; j++)
                    {
                        keyPoints.Add(start++);
                    }
                }
            }
            // The bottom centre ends at vList.Count - 2 and the top centre at vList.Count - 1, and
            // the cap loops read them from those slots.
            vList.Add(new Vertex(0, 0, z));
            vList.Add(new Vertex(0, 0, z + 1.0));

            for (int i = 0; i < vList.Count; i++)
            {
                ((Vertex)vList[i]).Index = i;
            }

            for (int i = 0; i < numrow; i++)
            {
                for (int j = 0; j < numsec; j++)
                {
                    fList.Add(new Face());
                    fList.Add(new Face());

                    ((Face)fList[2 * (i * numsec + j)]).vList[0] = (Vertex)vList[i * numsec + j];
                    ((Face)fList[2 * (i * numsec + j)]).vList[1] = (Vertex)vList[(i + 1) * numsec + (j + 1) % numsec];
                    ((Face)fList[2 * (i * numsec + j)]).vList[2] = (Vertex)vList[(i + 1) * numsec + j];

                    ((Face)fList[2 * (i * numsec + j) + 1]).vList[0] = (Vertex)vList[i * numsec + j];
                    ((Face)fList[2 * (i * numsec + j) + 1]).vList[1] = (Vertex)vList[i * numsec + (j+1) % numsec];
                    ((Face)fList[2 * (i * numsec + j) + 1]).vList[2] = (Vertex)vList[(i + 1) * numsec + (j + 1) % numsec];
                }
            }

            //bottom
            for (int j=0; j<numsec; j++)
            {
                // This fan lists j + 1 before j, while the top fan lists j before j + 1, so the
                // two caps wind in opposite directions.
                fList.Add(new Face());
                ((Face)fList[fList.Count - 1]).vList[0] = (Vertex)vList[(j + 1)%numsec];
                ((Face)fList[fList.Count - 1]).vList[1] = (Vertex)vList[j];
                ((Face)fList[fList.Count - 1]).vList[2] = (Vertex)vList[vList.Count - 2];
            }

            for (int j = 0; j<numsec; j++)
            {
                fList.Add(new Face());
                ((Face)fList[fList.Count - 1]).vList[0] = (Vertex)vList[vList.Count - 1];
                ((Face)fList[fList.Count - 1]).vList[1] = (Vertex)vList[numrow * numsec + j];
                ((Face)fList[fList.Count - 1]).vList[2] = (Vertex)vList[numrow * numsec + (j + 1) % numsec];
            }

            this.vList = new Vertex[vList.Count];
            this.fList = new Face[fList.Count];
            for (int i = 0; i < vList.Count; i++)
                this.vList[i] = (Vertex)vList[i];

            for (int i = 0; i < fList.Count; i++)
                this.fList[i] = (Face)fList[i];



            // Three 32-segment unit circles at z = 0, 0.5 and 1, then four vertical segments from
            // z = 0 to z = 1: 100 segments, 200 endpoints.
            int numOfLines = 32;
            int numCircles = 3;
            lines = new Vector3d[2 * (numOfLines * numCircles + 4)];
            double dtheta = 2 * Math.PI / (double)numOfLines;
            for (int i=0; i<numOfLines; i++)
            {
                lines[2 * i] = new Vector3d(Math.Cos(i * dtheta), Math.Sin(i * dtheta), 0);
                // The % makes the last segment end at angle 0, which closes the circle.
                lines[2*i+1] = new Vector3d(Math.Cos((i+1)%numOfLines * dtheta), Math.Sin((i+1)%numOfLines * dtheta), 0);
            }

            for (int i=0; i<numOfLines; i++)
            {
                lines[2 * (numOfLines + i)] = new Vector3d(Math.Cos(i * dtheta), Math.Sin(i * dtheta), 0.5);
                lines[2 * (numOfLines + i) + 1] = new Vector3d(Math.Cos((i + 1) % numOfLines * dtheta), Math.Sin((i + 1) % numOfLines * dtheta), 0.5);
            }
            for (int i=0;i<numOfLines; i++)
            {
                lines[2 * (2 * numOfLines + i)] = new Vector3d(Math.Cos(i * dtheta), Math.Sin(i * dtheta), 1);
                lines[2 * (2 * numOfLines + i) +1] =new Vector3d(Math.Cos((i+1)%numOfLines * dtheta), Math.Sin((i+1)%numOfLines * dtheta), 1);
                
            }
            // Segments 96 to 99 are the verticals at (1,0), (0,1), (-1,0) and (0,-1).
            lines[2*(3*numOfLines)] = new Vector3d(1,0,0);
            lines[2*(3*numOfLines)+1] = new Vector3d(1,0,1);
            lines[2*(3*numOfLines+1)] = new Vector3d(0,1,0);
            lines[2*(3*numOfLines+1)+1] = new Vector3d(0,1,1);
            lines[2*(3*numOfLines+2)] = new Vector3d(-1,0,0);
            lines[2*(3*numOfLines+2)+1] = new Vector3d(-1,0,1);
            lines[2*(3*numOfLines+3)] = new Vector3d(0,-1,0);
            lines[2*(3*numOfLines+3)+1] = new Vector3d(0,-1,1);
        }


    }

}
