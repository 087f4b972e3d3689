/*
 * Builds a closed polyhedron from a stack of polygons with matching point counts. Each polygon
 * becomes a face, and each pair of consecutive polygons is joined by quadrilateral side faces that
 * pair point j of one with point j of the next.
 */
using System.Collections.Generic;


namespace SmartArrangement
{
    /// <summary>
    /// A polyhedron proxy
    /// </summary>
    public class GCProxy:PolyProxy
    {
        public GCProxy(List<Polygon> plgs)
        {
            points3 = new List<Point3>();

            foreach (Polygon p in plgs)
            {
                points3.AddRange(p.points3);
            }

            int n = plgs.Count;
          
            for (int i = 0; i < n - 1; i++)
            {
                Polygon A = plgs[i];
                Polygon B = plgs[i + 1];

                AddPolygon(A);

                int c = A.points3.Count;
                for (int j = 0; j < c; j++)
                {
                    int index = j;
                    int index2 = (j + 1) % c;
                    // From j = 2 on, the two indices swap, so c = 4 yields side edges (0,1),
                    // (1,2), (3,2) and (0,3).
                    if (j > 1)
                    {
                        index = (j + 1) % c;
                        index2 = j;
                    }
                    Point3[] p = new Point3[] { A.points3[index], A.points3[index2], B.points3[index2], B.points3[index] };
                    Polygon plg = new Polygon(p);

                    AddPolygon(plg);

                }
            }
            AddPolygon(plgs[n-1]);
        }

    }
}
