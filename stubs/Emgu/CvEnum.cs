// Stand-in for Emgu.CV (2.x API): the enums of Emgu.CV.CvEnum, holding only the values this program calls.
namespace Emgu.CV.CvEnum
{
    /// <summary>Interpolation used by <see cref="Emgu.CV.CvInvoke.cvResize{TColor, TDepth}"/>.</summary>
    public enum INTER
    {
        /// <summary>Bicubic interpolation over a 4x4 neighbourhood.</summary>
        CV_INTER_CUBIC = 2,
    }

    /// <summary>How <see cref="Emgu.CV.Image{TColor, TDepth}.Flip"/> flips an image.</summary>
    public enum FLIP
    {
        /// <summary>Turn upside down (around the horizontal axis): row y goes to row height-1-y.</summary>
        VERTICAL = 2,
    }

    /// <summary>Order of the points of a convex hull, with x to the right and y upwards.</summary>
    public enum ORIENTATION
    {
        /// <summary>Counter-clockwise (positive signed area).</summary>
        CV_COUNTER_CLOCKWISE = 2,
        /// <summary>The same as <see cref="CV_COUNTER_CLOCKWISE"/> (later Emgu name).</summary>
        COUNTER_CLOCKWISE = 2,
    }

    /// <summary>Method of <see cref="Emgu.CV.CameraCalibration.FindHomography"/>.</summary>
    public enum HOMOGRAPHY_METHOD
    {
        /// <summary>Robust fit. The stand-in fits all points by least squares (see FindHomography).</summary>
        RANSAC = 8,
    }
}
