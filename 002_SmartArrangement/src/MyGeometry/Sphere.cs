/*
 * Builds a UV sphere as a triangle mesh: one vertex at each pole and level/2-1 latitude rings of
 * level vertices each. Triangle fans join the rings to the poles, and pairs of triangles join
 * neighbouring rings. The vertices of one middle ring are recorded in keyPoints, then the lists
 * are copied into vList and fList.
 */
using System;
using System.Collections.Generic;

namespace MyGeometry
{
    public class Sphere: Polyhedron
    {
        public int level = 8;
        /// <summary>
        /// The constructor reads radius. Its parameter named level shadows the level field, which
        /// the constructor leaves unchanged.
        /// </summary>
        public double radius = 1;
        #region General Sphere
        public Sphere(byte level)
            : base()
        {
            List<Vertex> vl = new List<Vertex>();
            List<Face> fl = new List<Face>();

            // Both steps are 2π/level: around the axis this gives level sectors, and over the π
            // from pole to pole it gives level/2 steps. Example: level 8 puts rings at -45°, 0°
            // and 45° latitude, for 2+3*8 = 26 vertices.
            double deltaU = 2 * Math.PI / level;
            double deltaV = 2 * Math.PI / level;

            int iv_level = level / 2;
            for (int iv = 0; iv <= iv_level; ++iv)
            {
                // Index layout: the south pole is 0, ring iv starts at (iv-1)*level+1, and the
                // north pole is last.
                if (iv == 0 || iv == iv_level)
                {
                    double x = 0, y = 0, z = (iv == 0) ? -this.radius : this.radius;
                    vl.Add(new Vertex(x, y, z));
                }
                else
                {
                    double v = -Math.PI / 2 + iv * deltaV;
                    double rU = this.radius * Math.Cos(v);
                    double z = this.radius * Math.Sin(v);
                    for (int iu = 0; iu < level; ++iu)
                    {
                        double u = iu * deltaU;
                        double x = rU * Math.Cos(u);
                        double y = rU * Math.Sin(u);
                        vl.Add(new Vertex(x, y, z));
                    }
                }
            }

            #region Indices
            for (int h = 0; h < vl.Count; ++h)
            {
                vl[h].Index = h;
            }
            #endregion

            #region Faces
            // Band iv joins ring iv to ring iv+1. The first band is a fan from the south pole, the
            // last is a fan into the north pole, and the modulo closes each ring. Level 8 gives
            // 8+16+16+8 = 48 faces.
            for (int iv = 0; iv < iv_level; ++iv)
            {
                if (iv == 0)
                {
                    int ind0 = 0;
                    for (int iu = 0; iu < level; ++iu)
                    {
                        int delta0 = iu + 1;
                        int delta1 = (iu + 1) % level + 1;
                        Face f = new Face();
                        f.vList[0] = vl[ind0];
                        f.vList[1] = vl[delta1];
                        f.vList[2] = vl[delta0];
                        fl.Add(f);
                    }
                }
                else if (iv == iv_level - 1)
                {
                    int ind0 = vl.Count - 1;
                    for (int iu = 0; iu < level; ++iu)
                    {
                        int ind = (iv - 1) * level;
                        int delta0 = iu + ind + 1;
                        int delta1 = (iu + 1) % level + ind + 1;
                        Face f = new Face();
                        f.vList[0] = vl[delta0];
                        f.vList[1] = vl[delta1];
                        f.vList[2] = vl[ind0];
                        fl.Add(f);
                    }
                }
                else
                {
                    for (int iu = 0; iu < level; ++iu)
                    {
                        int ind = (iv - 1) * level;
                        int i00 = iu + ind + 1;
                        int i01 = (iu + 1) % level + ind + 1;
                        int i10 = i00 + level;
                        int i11 = i01 + level;
                        Face f0 = new Face();
                        Face f1 = new Face();
                        f0.vList[0] = vl[i00];
                        f0.vList[1] = vl[i11];
                        f0.vList[2] = vl[i10];
                        f1.vList[0] = vl[i00];
                        f1.vList[1] = vl[i01];
                        f1.vList[2] = vl[i11];
                        fl.Add(f0);
                        fl.Add(f1);
                    }
                }
            }
            #endregion

            // ind_middle is the first index of ring iv_level/2, found with the ring-start rule
            // above. For level 8 that is ring 2 at the equator, so keyPoints gets 9 to 16.
            int iv_middle = iv_level / 2, iu_middle = iv_middle - 1;
            int ind_middle = iu_middle * level + 1;
            
            for (int iu = 0; iu < level; ++iu)
            {
                this.keyPoints.Add(iu + ind_middle);
            }

            //Add Vertex
            this.vList = new Vertex[vl.Count];
            this.fList = new Face[fl.Count];

            //Add input
            for (int index = 0; index < vl.Count; ++index)
                this.vList[index] = vl[index];

            //Add input
            for (int index = 0; index < fl.Count; ++index)
                this.fList[index] = fl[index];
        }
        #endregion        
    }
}
