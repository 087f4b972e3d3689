/*
 * Holds a triangle mesh as Vertex objects shared by Faces that each reference three of them, and
 * converts it into a Mesh made of flat lists. Shape constructors fill vList and fList and must set
 * each Vertex.Index to its position in vList, because GetMesh writes face corners by Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace MyGeometry
{
    // Vertex with an index and a position
    public class Vertex
    {
        public Vertex()
        {
            Pos = new Vector3d();
            AdjV = new System.Collections.ArrayList();
        }

        public Vertex(double x, double y, double z)
        {
            Pos = new Vector3d(x, y, z);
            AdjV = new System.Collections.ArrayList();
        }
        public Vertex(Vector3d v)
        {
            Pos = new Vector3d(v);
            AdjV = new System.Collections.ArrayList();
        }

        // Getter and settor for vertex index
        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }
        /// <summary>
        /// Starts at 0; GetMesh uses it as the vertex's position in vList.
        /// </summary>
        int m_index = new int();

        // Getter and settor for position
        public Vector3d Pos
        {
            get { return m_pos; }
            set { m_pos = value; }
        }
        Vector3d m_pos = new Vector3d();


        public ArrayList AdjV
        {
            get { return m_adjV; }
            set { m_adjV = value; }
        }
        ArrayList m_adjV;
    }

    // Face that contains 3 vertices
    public class Face
    {
        public Face()
        {
            // Three empty slots that the shapes fill in winding order; GetMesh reads all three.
            vList = new Vertex[3];
        }

        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }
        int m_index = new int();

        public Vertex[] vList
        {
            get { return m_vList; }
            set { m_vList = value; }
        }
        Vertex[] m_vList;
    }


    public class Polyhedron
    {
        // List of vertices and faces
        public Vertex[] vList;
        public Face[] fList;

        public List<int> keyPoints = new List<int>();

        public Vector3d[] lines = new Vector3d[0];

        public Polyhedron()
        {
            // With empty arrays, GetMesh and GetLines give empty results for a shape that fills
            // nothing.
            vList = new Vertex[0];
            fList = new Face[0];
        }

        // Convert polyhedron to mesh
        public Mesh GetMesh()
        {
            // Positions are stored as x, y, z for each vertex and faces as three vertex indices
            // each, so index k selects coordinates 3k..3k+2; the parameterless Cuboid yields 24
            // coordinates and 36 indices.
            ArrayList vListCopy = new ArrayList();
            ArrayList fListCopy = new ArrayList();

            for (int i = 0; i < vList.Count(); i++)
            {
                for (int j = 0; j < 3; j++)
                    vListCopy.Add(vList[i].Pos[j]);

            }
            for (int i = 0; i < fList.Count(); i++)
            {
                for (int j = 0; j < 3; j++)
                    fListCopy.Add(fList[i].vList[j].Index);
            }

            Mesh mesh = new Mesh(vListCopy, fListCopy);
            return mesh;
        }

        public Vector3d[] GetLines()
        {
            // A new array, so callers can replace entries without changing lines.
            var res = new Vector3d[lines.Count()];
            for (int i = 0; i < lines.Count(); i++)
                res[i] = lines[i];

            return res;
        }
    }
}
