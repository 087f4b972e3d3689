namespace MyGeometry
{
    /// <summary>
    /// A 2x2 matrix stored row by row.
    /// </summary>
    public class Matrix2d
    {
        private double[] e = new double[4];

        public Matrix2d(double m00, double m01, double m10, double m11)
        {
            e[0] = m00; e[1] = m01;
            e[2] = m10; e[3] = m11;
        }
    }
}
