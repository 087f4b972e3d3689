/*
 * Builds one proxy surface from an ordered stack of polygon sections. Every vertex of every
 * polygon is pooled into points3, and each polygon is added as a face through the inherited
 * AddPolygon. Each neighbouring pair of polygons is joined by quads that link equal vertex
 * indices.
 */
using System.Collections.Generic;
using X = MyGeometry; 

namespace SmartArrangement
{
    public class GCProxy : PolyProxy
    {
        public GCProxy(List<Polygon> plgs)
        {
            this.points3 = new List<Point3>();
            

            foreach (Polygon plg in plgs)
            {
                this.points3.AddRange(plg.points3);
            }


            int num = plgs.Count;
            for (int p = 0; p < num - 1;p++ )
            {
                Polygon plg1 = plgs[p];
                Polygon plg2 = plgs[p + 1];
                
                AddPolygon(plg1);

                int total1 = plg1.points3.Count;
                for(int i=0; i<total1; i++)
                {
                    // Quads for i of 0 and 1 run from i to i+1, and from i = 2 the two indices
                    // swap, reversing those quads' vertex order. plg2 needs at least as many
                    // points as plg1.
                    int i1=i, i2 = (i + 1) % total1;

                    if(i>1)
                    {
                        i1 = (i + 1) % total1;
                        i2 = i;
                    }

                    Point3[] ps = new Point3[] { 
                        plg1.points3[i1], plg1.points3[i2], 
                        plg2.points3[i2], plg2.points3[i1]
                    };

                    Polygon quad = new Polygon(ps);

                    AddPolygon(quad);
                }
                
            }

            AddPolygon(plgs[num-1]);
        }
    }

}
