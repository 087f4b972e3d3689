/*
 * Frame of three axes b1, b2 and N, with a snapshot of each held in old_b1, old_b2 and old_N.
 */
using System;
using MyGeometry;

namespace SmartArrangement
{
    public class LocalFrame:ICloneable
    {
        public Vector3d b1;
        public Vector3d b2;
        public Vector3d N;

        // save copy of b1,b2,N if changed
        public Vector3d old_b1=new Vector3d();
        public Vector3d old_b2=new Vector3d();
        public Vector3d old_N=new Vector3d();

        /// <summary>
        /// The clone gets fresh axis vectors and then calls Copy on itself, so its snapshot equals
        /// its own current axes rather than the source's old values.
        /// </summary>
        public object Clone()
        {
            LocalFrame localFrame = new LocalFrame();
            localFrame.b1 = new Vector3d(this.b1);
            localFrame.b2 = new Vector3d(this.b2);
            localFrame.N = new Vector3d(this.N);
            localFrame.Copy(); // copy as original
            return localFrame;
        }

        /// <summary>
        /// Writes components into the existing old_* vectors instead of assigning new ones.
        /// </summary>
        public void Copy()
        {
            old_b1.x = b1.x; old_b1.y = b1.y; old_b1.z = b1.z;
            old_b2.x = b2.x; old_b2.y = b2.y; old_b2.z = b2.z;
            old_N.x = N.x; old_N.y = N.y; old_N.z = N.z;
        }

        /// <summary>
        /// Each axis is replaced by the value Normalize() returns; the old_* snapshot is left as it
        /// was.
        /// </summary>
        public void Normalize()
        {
            b1 = b1.Normalize();
            b2 = b2.Normalize();
            N = N.Normalize();
        }
    }
}
