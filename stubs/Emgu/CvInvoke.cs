// Stand-in for Emgu.CV (2.x API): the CvInvoke functions this program calls (image ROI and resize), in managed code.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>Limits the image to the given rectangle (clipped to the image) until cvResetImageROI.</summary>
        public static void cvSetImageROI<TColor, TDepth>(Image<TColor, TDepth> image, Rectangle rect)
            where TColor : struct where TDepth : struct
        {
            image.ROI = rect;
        }

        /// <summary>Makes the whole image the region of interest again.</summary>
        public static void cvResetImageROI<TColor, TDepth>(Image<TColor, TDepth> image)
            where TColor : struct where TDepth : struct
        {
            image.ResetROI();
        }

        /// <summary>
        /// Resizes src (its region of interest) to fill dst (its region of interest).
        /// Bicubic: a 4x4 neighbourhood with the cubic convolution kernel (a = -0.75), pixel centres
        /// aligned, edge pixels repeated beyond the border.
        /// </summary>
        public static void cvResize<TColor, TDepth>(Image<TColor, TDepth> src, Image<TColor, TDepth> dst, INTER interpolation)
            where TColor : struct where TDepth : struct
        {
            if (interpolation != INTER.CV_INTER_CUBIC)
                throw new NotSupportedException("Interpolation " + interpolation);
            int sw = src.Width, sh = src.Height, dw = dst.Width, dh = dst.Height;
            double scaleX = (double)sw / dw, scaleY = (double)sh / dh;
            int[] xs = new int[4], ys = new int[4];
            double[] wx = new double[4], wy = new double[4];
            for (int y = 0; y < dh; y++)
            {
                Taps((y + 0.5) * scaleY - 0.5, sh, ys, wy);
                for (int x = 0; x < dw; x++)
                {
                    Taps((x + 0.5) * scaleX - 0.5, sw, xs, wx);
                    for (int c = 0; c < 3; c++)
                    {
                        double sum = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            double row = 0;
                            for (int i = 0; i < 4; i++)
                                row += wx[i] * src.Get(ys[j], xs[i], c);
                            sum += wy[j] * row;
                        }
                        dst.Set(y, x, c, Image<TColor, TDepth>.ToByte(sum));
                    }
                }
            }
        }

        // The four source indices (clamped to [0, n-1]) around position p and their cubic weights.
        private static void Taps(double p, int n, int[] idx, double[] w)
        {
            int p0 = (int)Math.Floor(p);
            double t = p - p0;
            for (int k = 0; k < 4; k++)
            {
                idx[k] = Math.Min(Math.Max(p0 - 1 + k, 0), n - 1);
                w[k] = Cubic(t + 1 - k);
            }
        }

        private static double Cubic(double d)
        {
            const double a = -0.75;
            d = Math.Abs(d);
            if (d <= 1) return ((a + 2) * d - (a + 3)) * d * d + 1;
            if (d < 2) return ((a * d - 5 * a) * d + 8 * a) * d - 4 * a;
            return 0;
        }
    }
}
