/*
 * Evaluates a bicubic patch over a 4x4 grid of samples in two steps. updateCoefficients turns the
 * grid into sixteen polynomial coefficients, and getValue then evaluates that polynomial at any
 * (x, y) without touching the grid. The coefficients persist between calls, so one update serves
 * many lookups. Calling getValue before any update returns 0 because every field starts at zero.
 * The first index of p runs along x and the second along y, the same order BicubicInterpolator
 * uses.
 */
namespace SmartArrangement
{
    public class CachedBicubicInterpolator
    {
        /// <summary>
        /// Coefficient aij multiplies x^i * y^j in getValue.
        /// </summary>
        private double a00;
        private double a01;
        private double a02;
        private double a03;
        private double a10;
        private double a11;
        private double a12;
        private double a13;
        private double a20;
        private double a21;
        private double a22;
        private double a23;
        private double a30;
        private double a31;
        private double a32;
        private double a33;
        /// <summary>
        /// Each coefficient is a fixed linear combination of the samples, so p needs four rows of
        /// at least four values. The weights make the patch pass through the middle samples: at
        /// x=0, y=1 the a0j terms sum to exactly p[1][2], since the weights on p[1][0], p[1][1] and
        /// p[1][3] cancel, and at x=1, y=0 the ai0 terms give p[2][1].
        /// </summary>
        public void updateCoefficients(double[][] p)
        {
            a00 = p[1][1];
            a01 = -.5 * p[1][0] + .5 * p[1][2];
            a02 = p[1][0] - 2.5 * p[1][1] + 2 * p[1][2] - .5 * p[1][3];
            a03 = -.5 * p[1][0] + 1.5 * p[1][1] - 1.5 * p[1][2] + .5 * p[1][3];
            a10 = -.5 * p[0][1] + .5 * p[2][1];
            a11 = .25 * p[0][0] - .25 * p[0][2] - .25 * p[2][0] + .25 * p[2][2];
            a12 = -.5 * p[0][0] + 1.25 * p[0][1] - p[0][2] + .25 * p[0][3] + .5 * p[2][0] - 1.25 * p[2][1] + p[2][2] - .25 * p[2][3];
            a13 = .25 * p[0][0] - .75 * p[0][1] + .75 * p[0][2] - .25 * p[0][3] - .25 * p[2][0] + .75 * p[2][1] - .75 * p[2][2] + .25 * p[2][3];

            a20 = p[0][1] - 2.5 * p[1][1] + 2 * p[2][1] - .5 * p[3][1];
            a21 = -.5 * p[0][0] + .5 * p[0][2] + 1.25 * p[1][0] - 1.25 * p[1][2] - p[2][0] + p[2][2] + .25 * p[3][0] - .25 * p[3][2];
            a22 = p[0][0] - 2.5 * p[0][1] + 2 * p[0][2] - .5 * p[0][3] - 2.5 * p[1][0] + 6.25 * p[1][1] - 5.0 * p[1][2] + 1.25 * p[1][3] + 2 * p[2][0] - 5.0 * p[2][1] + 4 * p[2][2] - p[2][3] - .5 * p[3][0] + 1.25 * p[3][1] - p[3][2] + .25 * p[3][3];
            a23 = -.5 * p[0][0] + 1.5 * p[0][1] - 1.5 * p[0][2] + .5 * p[0][3] + 1.25 * p[1][0] - 3.75 * p[1][1] + 3.75 * p[1][2] - 1.25 * p[1][3] - p[2][0] + 3 * p[2][1] - 3 * p[2][2] + p[2][3] + .25 * p[3][0] - .75 * p[3][1] + .75 * p[3][2] - .25 * p[3][3];

            a30 = -.5 * p[0][1] + 1.5 * p[1][1] - 1.5 * p[2][1] + .5 * p[3][1];
            a31 = .25 * p[0][0] - .25 * p[0][2] - .75 * p[1][0] + .75 * p[1][2] + .75 * p[2][0] - .75 * p[2][2] - .25 * p[3][0] + .25 * p[3][2];
            a32 = -.5 * p[0][0] + 1.25 * p[0][1] - p[0][2] + .25 * p[0][3] + 1.5 * p[1][0] - 3.75 * p[1][1] + 3 * p[1][2] - .75 * p[1][3] - 1.5 * p[2][0] + 3.75 * p[2][1] - 3 * p[2][2] + .75 * p[2][3] + .5 * p[3][0] - 1.25 * p[3][1] + p[3][2] - .25 * p[3][3];
            a33 = .25 * p[0][0] - .75 * p[0][1] + .75 * p[0][2] - .25 * p[0][3] - .75 * p[1][0] + 2.25 * p[1][1] - 2.25 * p[1][2] + .75 * p[1][3] + .75 * p[2][0] - 2.25 * p[2][1] + 2.25 * p[2][2] - .75 * p[2][3] - .25 * p[3][0] + .75 * p[3][1] - .75 * p[3][2] + .25 * p[3][3];
        }
        /// <summary>
        /// Each bracket is a cubic in y that weights one power of x. The unit square spans p[1][1]
        /// to p[2][2]; nothing clamps x or y, so inputs outside [0, 1] extrapolate the cubic.
        /// </summary>
        public double getValue(double x, double y)
        {
            double x2 = x * x;
            double x3 = x2 * x;
            double y2 = y * y;
            double y3 = y2 * y;

            return (a00 + a01 * y + a02 * y2 + a03 * y3) +
              (a10 + a11 * y + a12 * y2 + a13 * y3) * x +
              (a20 + a21 * y + a22 * y2 + a23 * y3) * x2 +
              (a30 + a31 * y + a32 * y2 + a33 * y3) * x3;
        }
    }
}
