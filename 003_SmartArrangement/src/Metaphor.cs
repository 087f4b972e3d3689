/*
 * Describes on-screen manipulation handles and turns a drag from start to end into a Transform. A
 * translation handle is a segment from its center along axis and yields the offset end minus
 * start. A rotation handle is a sampled circle around its center and yields the rotation that
 * carries start onto end. RigidTransMetaphor groups handles around one center: Translate moves
 * them all from their old positions during a drag, and TranslateUpdate commits the move and
 * rebuilds their geometry.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public class Metaphor
    {
        public MyGeometry.Vector3d axis;
        public MyGeometry.Vector2d screendir;
        public Point3 start = null;
        public Point3 end = null;
        public int type = 0;
        public bool visible = true;
        public Point3 center = null;
        public MyGeometry.Vector3d[] points = null;
        
        public Metaphor()
        {
        }
        public void ReleaseMetaphorPoints()
        {
            start = end = null;
        }
        public virtual Transform GetTransformation()
        {
            return default(Transform);
            
        }
    }
    public class RotationMetaphor:Metaphor
    {
        public double radius = 0;
        public RotationMetaphor(Vector3d c, Vector3d axis, double radius, int num)
        {
            type = 1;
            this.center = new Point3(c);
            this.axis = axis;
            this.radius = radius;
            points = new Vector3d[num];
            Compute();
        }
        public override Transform GetTransformation()
        {
            TransformStyle ts = TransformStyle.Rotation;
            // Until both drag points exist, the result is identity.
            if (start == null || end == null)
                return new Transform(MyGeometry.Matrix4d.IdentityMatrix(), ts);
            
            MyGeometry.Vector3d u = start.pos - center.pos;
            MyGeometry.Vector3d v = end.pos - center.pos;
            // The rotation axis comes from the drag itself, not from the handle's axis field.
            // Parallel or zero vectors give a near-zero cross product and return identity. For
            // example, u = (1,0,0) and v = (0,1,0) give axis (0,0,1) and angle pi/2.
            MyGeometry.Vector3d axis = u.Cross(v);
            if (double.IsNaN(axis.x) || axis.Length() < 0.00000001)
            {
                return new Transform(MyGeometry.Matrix4d.IdentityMatrix(), ts);
            }
            axis = axis.Normalize();
            double acosparm = u.Normalize().Dot(v.Normalize());

            if (acosparm < -1) acosparm = -1;
            else if (acosparm > 1) acosparm = 1;
            
            MyGeometry.Matrix4d mat = MyGeometry.Matrix4d.RotationMatrix(axis, Math.Acos(acosparm));
            return new Transform(mat, ts);

        }
        public void Compute()
        {

            // Compute the Axis X
            MyGeometry.Vector3d xAxis = new MyGeometry.Vector3d(-axis.y, axis.x, 0);
            xAxis = xAxis.Normalize();
            // When axis lies along z, (-y, x, 0) is the zero vector, so a fixed x axis replaces
            // whatever Normalize produced.
            if (axis.x == 0 && axis.y == 0)
            {
                xAxis = new MyGeometry.Vector3d(1, 0, 0);
            }
            int num = points.Length;

            // The circle is sampled at num evenly spaced angles. For example, num = 4 gives points
            // 90 degrees apart, at distance radius from the center, in the plane perpendicular to
            // axis.
            double step = Math.PI * 2.0 / num;
            for (int i = 0; i < num; i++)
            {
                double angle = i * step;
                MyGeometry.Matrix4d rotmat = MyGeometry.Matrix4d.RotationMatrix(axis, angle);
                MyGeometry.Matrix3d rotmat3 = rotmat.ToMatrix3d();
                MyGeometry.Vector3d newAxisX = rotmat3 * xAxis;
                points[i] = center.pos + newAxisX * radius;

            }
        }
    }
    public class TranslationMetaphor:Metaphor
    {
        public double length = 0;
        public TranslationMetaphor(Vector3d c, Vector3d axis,double length)
        {
            type = 0;
            this.length = length;
            this.center = new Point3(c);
            this.axis = axis;

            points = new Vector3d[2];
            points[0] = c;
            points[1] = c + axis * length;

            // start is preset to the center, so a drag only has to supply end.
            start = new Point3(c);
        }
        public override Transform GetTransformation()
        {
            TransformStyle ts = TransformStyle.Translation;
            if (start == null || end == null)
                return new Transform(MyGeometry.Matrix4d.IdentityMatrix(),ts);

            return new Transform(MyGeometry.Matrix4d.TranslationMatrix(end.pos - start.pos),ts);
        }
        public void Update()
        {
            points[0] = center.pos;
            points[1] = center.pos + axis * length;
        }
    }
    public class RigidTransMetaphor
    {
        public Point3 center = null;
        public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();
        public List<RotationMetaphor> rotatmetaphors = new List<RotationMetaphor>();
        public RigidTransMetaphor(Vector3d center)
        {
            this.center = new Point3(center);
        }
        public void AddMetaphor(TranslationMetaphor mtphor)
        {
            this.transmetaphors.Add(mtphor);
        }
        public void AddMetaphor(RotationMetaphor mtphor)
        {
            this.rotatmetaphors.Add(mtphor);
        }
        /// <summary>
        /// Offsets are added to oldpos, not pos, so repeated calls during one drag replace each
        /// other instead of adding up.
        /// </summary>
        public void Translate(Vector3d t)
        {
            center.pos = center.oldpos + t;
            foreach (TranslationMetaphor tm in transmetaphors)
            {
                tm.center.pos = tm.center.oldpos + t;
            }
            foreach (RotationMetaphor rm in rotatmetaphors)
            {
                rm.center.pos = rm.center.oldpos + t;
            }
        }
        /// <summary>
        /// Commits the translation. The next drag measures from the new centers, translation
        /// handles restart at their center, and rotation handles drop their drag points and
        /// resample the circle around the moved center.
        /// </summary>
        public void TranslateUpdate()
        {
            center.UpdateOldPos();
            foreach (TranslationMetaphor tm in transmetaphors)
            {
                tm.center.UpdateOldPos();
                if (tm.start == null) tm.start = new Point3(tm.center.pos); else tm.start.pos = tm.center.pos;
                tm.Update();
            }
            foreach (RotationMetaphor rm in rotatmetaphors)
            {
                rm.center.UpdateOldPos();
                rm.ReleaseMetaphorPoints();
                rm.Compute();
            }
        }
    }

}
