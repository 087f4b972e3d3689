// Stand-in for Emgu.CV (2.x API): the Bgr colour of Emgu.CV.Structure, holding only the members this program calls.
using System.Drawing;

namespace Emgu.CV.Structure
{
    /// <summary>A colour given by its blue, green and red channels (0-255 for byte images).</summary>
    public struct Bgr
    {
        internal Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        /// <summary>The colour of a System.Drawing colour (alpha is dropped).</summary>
        public Bgr(Color color) : this(color.B, color.G, color.R) { }

        public double Blue { get; set; }
        public double Green { get; set; }
        public double Red { get; set; }
    }
}
