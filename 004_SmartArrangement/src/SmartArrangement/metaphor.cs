/*
 * Defines drag handles that turn two picked points, start and end, into a Transform. A rotation
 * handle is sampled as a circle around an axis, and a translation handle is drawn as a segment
 * along an axis. A group moves several handles together with its centre. The group places handles
 * from their saved oldpos during a drag, and TranslateUpdate commits the move and rebuilds each
 * handle's drawn points.
 */
using System;
using System.Collections.Generic;
using X = MyGeometry;

namespace SmartArrangement
{
    public class Metaphor
    {
        public int type; // 0 translation, 1 rotation
       

        public Point3 center;
        public X.Vector3d axis;
        public X.Vector2d screendir;

        public X.Vector3d[] points;

        public Point3 start=null, end=null;

        public bool visible = true;

        public Metaphor()
        {

        }

        public void ReleaseMetaphorPoints()
        {
            this.start = this.end = null;
        }

        /// <summary>
        /// Subclasses override this to build a matrix from start and end, and return the identity
        /// while either is null.
        /// </summary>
        public virtual Transform GetTransformation() { return new Transform(); }
    }

    public class RotationMetaphor : Metaphor
    {
        // start and end center angle
        // transformation is computed based on the start and end angle

        public double radius;

        /// <summary>
        /// Samples num points on the circle right away, so center, axis and radius are set before
        /// Compute runs.
        /// </summary>
        public RotationMetaphor(X.Vector3d c, X.Vector3d axis, double radius, int num)
        {
            this.type = 1;
            this.center = new Point3(c);
            this.axis = axis;
            this.radius = radius;

           

            points = new X.Vector3d[num];
            Compute();
           
        }

        public override Transform GetTransformation()
        {
            TransformStyle style = TransformStyle.Rotation;
            if (start == null || end == null)
            {
                return new Transform(MyGeometry.Matrix4d.IdentityMatrix(), style);
            }
            X.Vector3d v1 = start.pos - center.pos;
            X.Vector3d v2 = end.pos - center.pos;

            // The rotation turns the start direction onto the end direction about their cross
            // product, not about the axis field, which this local hides. Parallel or zero-length
            // directions give a near-zero or NaN cross and fall back to the identity. For v1 =
            // (1,0,0) and v2 = (0,1,0), the axis is (0,0,1), the cosine is 0 and the angle is π/2.
            X.Vector3d axis = v1.Cross(v2);

            if (double.IsNaN(axis.x) || axis.Length()< 1e-8)
            {
                return new Transform(MyGeometry.Matrix4d.IdentityMatrix(), style);

            }
            
            axis = axis.Normalize();
            double cosa = v1.Normalize().Dot(v2.Normalize());
            // Rounding can push the dot product of unit vectors just past ±1, where Math.Acos
            // returns NaN, and clamping keeps the angle defined.
            if (cosa < -1.0) cosa = -1.0; else if (cosa > 1.0) cosa = 1.0;

            
            X.Matrix4d matrix = X.Matrix4d.RotationMatrix(axis, Math.Acos(cosa));



            
            
            return new Transform(matrix, style);

        }
        

        public void Compute()
        {
            // (-ay, ax, 0) has zero dot product with the axis, so it lies in the circle's plane.
            // For an axis along z it is the zero vector, and (1,0,0) replaces it after the
            // normalise. Point i is this direction turned by i*2π/num, so num = 4 gives the angles
            // 0, π/2, π and 3π/2.
            X.Vector3d dir1 = new MyGeometry.Vector3d(-axis.y, axis.x, 0.0);

            dir1 = dir1.Normalize();

            if (axis.x == 0 && axis.y == 0)
            {
                dir1 = new X.Vector3d(1.0, 0.0, 0.0);
            }

            int num = points.Length;
            double ri = 2.0 * Math.PI / (num);
            for (int i = 0; i < num; i++)
            {
                double rx = i * ri;

                X.Matrix4d matrix = X.Matrix4d.RotationMatrix(axis, rx);
                X.Matrix3d matrix3 = matrix.ToMatrix3d();

                X.Vector3d newdir = matrix3 * dir1;

                points[i] = this.center.pos + newdir * this.radius;
            }
        }

    }

    public class TranslationMetaphor : Metaphor
    {
        public double length;

        public TranslationMetaphor(X.Vector3d c, X.Vector3d axis, double length)
        {
            this.type = 0;

            this.length = length;

            this.center = new Point3(c);
            this.axis = axis;
            points = new X.Vector3d[2];
            points[0] = c;
            points[1] = c + axis * length;

            // start is set at creation, so GetTransformation only waits for end.
            start = new Point3(c);

        }

        public override Transform GetTransformation()
        {
            TransformStyle style = TransformStyle.Translation;
            if (start == null || end == null)
            {
                return new Transform(MyGeometry.Matrix4d.IdentityMatrix(), style);
            }
            // The translation is end minus start, so start (1,0,0) and end (1,2,0) give a move of
            // (0,2,0).
            MyGeometry.Vector3d t = end.pos-start.pos;
            return new Transform(MyGeometry.Matrix4d.TranslationMatrix(t), style);
        }

        public void Update()
        {
            points[0] = this.center.pos;
            points[1] = this.center.pos+this.axis*this.length;
        }
    }

    public class RigidTransMetaphor
    {
        public Point3 center;
        public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();
        public List<RotationMetaphor> rotatmetaphors = new List<RotationMetaphor>();

        public RigidTransMetaphor(X.Vector3d center)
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
        /// Positions are set from oldpos plus t rather than added to, so t is the total offset
        /// since the last TranslateUpdate and repeated calls during one drag do not pile up.
        /// </summary>
        public void Translate(X.Vector3d t)
        {
            this.center.pos = this.center.oldpos + t;

            foreach(TranslationMetaphor mtphor in transmetaphors)
            {
                mtphor.center.pos = mtphor.center.oldpos + t;
                // not necessary to change start and end
            }

            foreach(RotationMetaphor mtphor in rotatmetaphors)
            {
                mtphor.center.pos = mtphor.center.oldpos + t;
                
            }

            
        }
        /// <summary>
        /// update oldpos;
        /// </summary>
        public void TranslateUpdate()
        {
            this.center.UpdateOldPos();
            foreach(TranslationMetaphor mtphor in transmetaphors)
            {
                mtphor.center.UpdateOldPos();
                // Resets each handle's drag start to its new centre so the next drag measures from
                // there; a handle released by ReleaseMetaphorPoints gets a new start there.
                if (mtphor.start == null) mtphor.start = new Point3(mtphor.center.pos); else mtphor.start.pos = mtphor.center.pos;

                mtphor.Update(); // update points
            }
            // Rotation handles move only an existing start, and Compute then re-samples the circle
            // around the moved centre.
            foreach(RotationMetaphor mtphor in rotatmetaphors)
            {
                mtphor.center.UpdateOldPos();
                if (mtphor.start != null)
                    mtphor.start.pos = mtphor.center.pos;

                mtphor.Compute();
            }
        }
    }
}
