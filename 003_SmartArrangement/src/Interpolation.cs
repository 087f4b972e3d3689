/*
 * Catmull-Rom cubic interpolation over four samples, plus a bicubic form that interpolates each of
 * four rows along y and then across the four results along x.
 */
using MyGeometry;

namespace SmartArrangement
{
    public class CubicInterpolator
    {
        public static double getValue(double[] p, double x) {
            // x = 0 returns p[1] and x = 1 returns p[2].
            return p[1] + 0.5 * x*(p[2] - p[0] + x*(2*p[0] - 5*p[1] + 4*p[2] - p[3] + x*(3*(p[1] - p[2]) + p[3] - p[0])));
    }
    }

    public class BicubicInterpolator : CubicInterpolator
    {
        public double getValue(double[][] p, double x, double y) {
            arr[0] = getValue(p[0], y);
            arr[1] = getValue(p[1], y);
            arr[2] = getValue(p[2], y);
            arr[3] = getValue(p[3], y);
            return getValue(arr, x);
    }
        double[] arr = new double[4];
    }
}
