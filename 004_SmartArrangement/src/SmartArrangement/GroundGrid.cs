/*
 * Builds a rectangular ground quad centered on the origin in the x–z plane at y = zlevel, with
 * width along x and height along z; rows and cols are only stored. Example: w=4, h=2 spans x from
 * -2 to 2 and z from -1 to 1.
 */
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// Ground is a plane polygon
    /// </summary>
    public class GroundGrid:Polygon
    {
        public double width;
        public double height;
        public double zlevel = -0.7;
        public int rows;
        public int cols;

        public GroundGrid(double w, double h,int rows,int cols)
        {
            double hw = w / 2;
            double hh = h / 2;
            double z = zlevel;
            var pp = new[]{ new Point3(new Vector3d(-hw,z,-hh)), 
                            new Point3(new Vector3d(-hw, z,hh)), 
                            new Point3(new Vector3d(hw, z,hh)), 
                            new Point3(new Vector3d(hw,z, -hh)) 
                          };
            this.rows = rows;
            this.cols = cols;
            this.width = w;
            this.height = h;

            points3.AddRange(pp);
            Compute();

        }

        /// <summary>
        /// Sets every corner's y to the given value, then recomputes the frame and center; the
        /// zlevel field itself keeps its old value.
        /// </summary>
        public void Move2Level(double zlevel)
        {
            foreach(Point3 p in points3)
            {
                p.pos.y = zlevel;
            }

            ComputeLocalFrame();
            ComputeCenter3();
        }
    }

}
