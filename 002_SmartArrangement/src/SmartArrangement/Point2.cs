/*
 * A 2D point with a texture coordinate that starts equal to its position. Translate always offsets
 * from the oldpos snapshot, so repeated calls replace rather than add until UpdateOldPos commits
 * pos. Clone copies position, index, texcoord and occluded.
 */
using System;
using MyGeometry;

namespace SmartArrangement
{
    public class Point2 : ICloneable
    {
        public Vector2d pos;
        public Vector2d texcoord;
        public Vector2d oldpos;
        public bool occluded = false;
        public int index = -1;

        public Point2(Vector2d pt)
        {
            oldpos = pos = pt;
            texcoord = pos;
        }
        public Point2()
        {
            oldpos = pos = new Vector2d();
            texcoord = pos;
        }

        public void Translate(Vector2d off)
        {
            pos = oldpos + off;
        }

        public void UpdateOldPos()
        {
            oldpos = pos;
        }
        public object Clone()
        {
            return new Point2(pos) { index = index, texcoord = texcoord, occluded = occluded };
        }
    }
}
