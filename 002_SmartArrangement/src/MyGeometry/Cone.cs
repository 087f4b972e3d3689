/*
 * Builds an open cone surface as a triangle mesh: rings of vertices whose radius grows linearly
 * from 0 at z=0 to 0.5 at z=1, joined band by band with two triangles per cell. Vertices are
 * collected, numbered by position, linked into faces by index arithmetic and copied into the
 * inherited vList and fList. No base cap is added.
 */
using System;
using System.Collections;

namespace MyGeometry
{
    public class Cone : MyGeometry.Polyhedron
    {
        #region WinCone
        public Cone(int level) : base()
        {
            #region Initialization
            ArrayList vl = new ArrayList();
            ArrayList fl = new ArrayList();

            // level sets the density: divU bands along the height and divV sectors around. Level 1
            // gives 3 bands and 4 sectors, so 16 vertices and 24 faces.
            int divU = 3 * level;
            int divV = 4 * level;
            #endregion
            #region Vertex
            double deltaU = 1.0f / divU;
            double radius = 0.5;

            double deltaV = Math.PI * 2 / divV;
            //Add top point
            for (int i = 0; i < divV; ++i)
                vl.Add(new Vertex(0 * radius * Math.Cos(i * deltaV), 0 * radius * Math.Sin(i * deltaV), 0));

            //Add row circle
            for (int iu = 0; iu < divU; iu++)
                for (int i = 0; i < divV; ++i)
                    vl.Add(new Vertex((iu + 1.0) / divU * radius * Math.Cos(i * deltaV), (iu + 1.0) / divU * radius * Math.Sin(i * deltaV), ((iu + 1) * deltaU)));
            #endregion
            #region Indices
            // Index must equal list position, because the faces below address vertices by the same
            // ring*divV+sector arithmetic.
            for (int i = 0; i < vl.Count; ++i)
            {
                ((Vertex)vl[i]).Index = i;
            }
            #endregion
            #region Faces
            // Vertex (iu, iv) sits at iu*divV+iv, and that cell's face pair sits at
            // 2*(iu*divV+iv). The modulo joins the last sector back to sector 0. Ring 0 holds divV
            // vertices, all at the origin.
            for (int iu = 0; iu < divU; iu++)
            {
                for (int iv = 0; iv < divV; ++iv)
                {
                    //f0
                    fl.Add(new Face());
                    fl.Add(new Face());

                    ((Face)fl[2 * (iu * divV + iv)]).vList[0] = (Vertex)vl[iu * divV + iv];
                    ((Face)fl[2 * (iu * divV + iv)]).vList[1] = (Vertex)vl[(iu + 1) * divV + (iv + 1) % divV];
                    ((Face)fl[2 * (iu * divV + iv)]).vList[2] = (Vertex)vl[(iu + 1) * divV + iv];

                    //f1
                    ((Face)fl[2 * (iu * divV + iv) + 1]).vList[0] = (Vertex)vl[iu * divV + iv];
                    ((Face)fl[2 * (iu * divV + iv) + 1]).vList[1] = (Vertex)vl[iu * divV + (iv + 1) % divV];
                    ((Face)fl[2 * (iu * divV + iv) + 1]).vList[2] = (Vertex)vl[(iu + 1) * divV + (iv + 1) % divV];
                }
            }
            #endregion
            #region Add input

            //Add Vertex
            vList = new Vertex[vl.Count];
            fList = new Face[fl.Count];

            //Add input
            for (int i = 0; i < vl.Count; ++i)
                vList[i] = (Vertex)vl[i];

            //Add input
            for (int i = 0; i < fl.Count; ++i)
                fList[i] = (Face)fl[i];
            #endregion



        }
        #endregion
    }
}
