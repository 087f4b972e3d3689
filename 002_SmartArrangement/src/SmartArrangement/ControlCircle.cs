/*
 * Mutable holder for a set of vertex indices with a center, its starting center, a scale and three
 * axis vectors.
 */
using System.Collections.Generic;
using MyGeometry;

using Jitter.Collision.Shapes;

namespace SmartArrangement
{
    public class ControlCircle
    {
        public Vector3d oldCenter;
        public Vector3d center;
        public Vector3d xAxis;
        public Vector3d yAxis;
        public Vector3d zAxis;

        public List<int> vertexIndexes = null;
        public double scale=1.0;

        /// <summary>
        /// Stores the caller's list itself rather than a copy; oldCenter is built through new
        /// Vector3d(c), while center keeps c as passed.
        /// </summary>
        public ControlCircle(List<int> ptIndexes, Vector3d c, double s, Vector3d x, Vector3d y, Vector3d z)
        {
            vertexIndexes = ptIndexes;
            center = c;

            oldCenter = new Vector3d(c);

            scale = s;

            xAxis = x;
            yAxis = y;
            zAxis = z;
        }

        public ControlCircle()
        {

        }
    }
}
