using System.Collections.Generic;
using System.Windows.Forms;

using Tao.OpenGl;

using MyGeometry;

namespace SmartArrangement
{
    //also save some information like polygon
    public class PArrPair
    {
        public byte gray;
        public Vector2d embeddingPoint;
        /// <summary>
        /// Always exactly two PAs, in the order given to the constructor.
        /// </summary>
        public List<PA> parrs = null; //this list has the same size with two, since our deafult number is 2, and it is set for the desired ss-pagg

        public PArrPair(PA p, PA q)
        {
            parrs = new List<PA>();
            parrs.Add(p);
            parrs.Add(q);
        }
    }
}
