/*
 * Interpolates a 4x4 grid by running the inherited one-dimensional getValue at y on each row, then
 * at x across the four results.
 */
namespace SmartArrangement
{
    public class BicubicInterpolator : CubicInterpolator
    {
        private double[] arr = new double[4];
        public double getValue(double[][] p, double x, double y)
        {
            arr[0] = getValue(p[0], y);
            arr[1] = getValue(p[1], y);
            arr[2] = getValue(p[2], y);
            arr[3] = getValue(p[3], y);
            return getValue(arr, x);
        }
    }
}
