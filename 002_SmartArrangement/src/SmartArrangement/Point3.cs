/*
 * A 3D point with an index, normal, optional symmetric partners and an optional rotation R. The
 * Vector3d constructor sets oldpos to the position, while the parameterless one leaves oldpos at
 * its default. Clone deep-copies R, copies index and normal, and leaves symmpoints null.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public class Point3 : ICloneable
    {
        public Vector3d pos;
        public int index = -1;
        public Vector3d oldpos;
        public Vector3d normal;
        public List<Point3> symmpoints = null;
        public Matrix3d R = null;//invR(p - p_o) = p'

        public Point3(Vector3d pt)
        {
            oldpos = pos = pt;
        }
        public Point3()
        {
            pos = new Vector3d();
        }

        public void UpdateOldPos()
        {
            oldpos = pos;
        }

        public object Clone()
        {
            Point3 clonePt = new Point3(pos);
            if (R != null)
                clonePt.R = new Matrix3d(R);
            clonePt.index = index;
            clonePt.normal = normal;
            return clonePt;
        }
    }
}
