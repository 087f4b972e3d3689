/*
 * Builds a flat w by h rectangle centred on the origin in the x–z plane at height y = zlevel, and
 * lets its corners be moved to a new height later; rows and cols are only stored.
 */
using MyGeometry;
using System;

namespace SmartArrangement
{
    public class GroundGrid : Polygon
    {
        public double width;
        public double height;
        public double zlevel = -0.7;
        public int rows;
        public int cols;
        public GroundGrid(Double w, Double h, int rows, int cols) {
            var halfwidth = w / 2.0;
            var halfheight = h / 2.0;
            // Field initializers run before the constructor body, so this reads -0.7.
            var level = zlevel;
            var points = new Point3[4] { new Point3(new Vector3d(-halfwidth, level, -halfheight)) , new Point3(new Vector3d(-halfwidth, level, halfheight)), new Point3(new Vector3d(halfwidth, level, halfheight)), new Point3(new Vector3d(halfwidth, level, -halfheight)) };
            this.rows = rows;
            this.cols = cols;
            this.width = w;
            this.height = h;
            points3.AddRange(points);            
            this.Compute();
        }
        /// <summary>
        /// Changes only the y of each corner, then refreshes the local frame and centre from the
        /// moved points.
        /// </summary>
        public void Move2Level(Double zlevel) {
            foreach(var p in points3){
                p.pos.y = zlevel;
            }
            this.ComputeLocalFrame();
            this.ComputeCenter3();
        }
    }
}
