/*
 * Stores a symmetric 3x3 matrix in six doubles and provides entrywise arithmetic, a matrix-vector
 * product, a closed-form eigen solver and in-place inversion. GetEigenvalues solves the
 * characteristic cubic and returns its roots sorted ascending. GetMinEigenvector calls it and
 * turns the smallest root into a unit eigenvector through the adjugate of the shifted matrix. The
 * Max variants run the same steps on the negated matrix, so the largest eigenvalue becomes the
 * smallest. Add and Invert change the instance in place, while the operators always build a new
 * matrix.
 */
using System;

namespace MyGeometry
{
    public class SymMatrix3d
    {
        /// <summary>
        /// The matrix is [[a,b,c],[b,d,e],[c,e,f]], as the vector product below reads it; b, c and
        /// e each stand for two mirrored entries.
        /// </summary>
        public double a, b, c, d, e, f;
        public SymMatrix3d()
        {
            a = b = c = d = e = f = 0;
        }

        public SymMatrix3d(Vector3d v)
            : this(v.x, v.y, v.z)
        { }

        /// <summary>
        /// Builds the outer product of (x,y,z) with itself, a rank-one matrix; for (1,2,0) it gives
        /// a=1, b=2, d=4 and c=e=f=0.
        /// </summary>
        public SymMatrix3d(double x, double y, double z)
        {
            a = x * x;
            b = x * y;
            c = x * z;
            d = y * y;
            e = y * z;
            f = z * z;
        }

        public SymMatrix3d(double a, double b, double c, double d, double e, double f)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
        }

        /// <summary>
        /// Adds into this instance so one object can accumulate a sum, whereas operator+ leaves
        /// both operands untouched and returns a new matrix.
        /// </summary>
        public void Add(SymMatrix3d other)
        {
            a += other.a;
            b += other.b;
            c += other.c;
            d += other.d;
            e += other.e;
            f += other.f;
        }

        public static SymMatrix3d operator+(SymMatrix3d m, SymMatrix3d other) {
            return new SymMatrix3d(
                m.a + other.a, m.b + other.b, m.c + other.c,
                m.d + other.d, m.e + other.e,
                m.f + other.f);
        }

        public static SymMatrix3d operator-(SymMatrix3d m, SymMatrix3d other) {
            return new SymMatrix3d(
                m.a - other.a, m.b - other.b, m.c - other.c,
                m.d - other.d, m.e - other.e,
                m.f - other.f);
        }

        public static SymMatrix3d operator*(SymMatrix3d m, double other) {
            return new SymMatrix3d(
                m.a * other, m.b * other, m.c * other, 
                m.d * other, m.e * other,
                m.f * other);
        }

        /// <summary>
        /// Division by zero follows double rules and yields infinities or NaN rather than an
        /// exception.
        /// </summary>
        public static SymMatrix3d operator /(SymMatrix3d m, double other)
        {
            return new SymMatrix3d(
                m.a / other, m.b / other, m.c / other, 
                m.d / other, m.e / other,
                m.f / other);
        }

        public static Vector3d operator*(SymMatrix3d m, Vector3d other) {
            return new Vector3d(
                m.a * other.x + m.b * other.y + m.c * other.z,
                m.b * other.x + m.d * other.y + m.e * other.z,
                m.c * other.x + m.e * other.y + m.f * other.z);
        }

        // Returns eigenvalues as a vector
        public Vector3d GetEigenvalues()
        {
            double m11, m12, m13, m22, m23, m33;
            m11 = this.a;
            m12 = this.b;
            m22 = this.d;
            m13 = this.c;
            m23 = this.e;
            m33 = this.f;

            // A is the determinant, B the sum of the three principal 2x2 minors and C the trace,
            // so the eigenvalues are the roots of λ³ − Cλ² + Bλ − A = 0.
            double A, B, C = 0;
            A = m11 * m22 * m33 + 2 * m12 * m13 * m23 - m11 * m23 * m23 - m22 * m13 * m13 - m33 * m12 * m12;
            B = m11 * m22 - m12 * m12 + m11 * m33 - m13 * m13 + m22 * m33 - m23 * m23;
            C = m11 + m22 + m33;

            double M, N = 0;

            // Substituting λ = t + C/3 removes the square term and leaves the depressed cubic t³ +
            // M t + N = 0.
            M = (3d * B - C * C) / 3d;
            N = (9 * B * C - 2 * C * C * C - 27 * A) / 27d;

            // q is the cubic's discriminant term; for a real symmetric matrix it is zero or
            // negative apart from rounding, which means three real roots.
            double q = N * N / 4 + M * M * M / 27d;
            double lambda1;
            double lambda2;
            double lambda3;
            // A positive q beyond the 1e-12 tolerance gets no root computation: all three values
            // are set to the first diagonal entry.
            if (q > 1e-12)
            {
                lambda1 = lambda2 = lambda3 = m11;
            }
            else
            {
                double p;
                // q between 0 and 1e-12 is handled as a repeated root: with p the signed cube root
                // of N/2, t = p is a double root and t = −2p a single one. The sign split keeps
                // Math.Pow away from negative bases, for which it returns NaN.
                if (q >= 0.0)
                {
                    p = (N > 0.0) ? Math.Pow(N / 2.0, 1.0 / 3.0) : -Math.Pow(-N / 2.0, 1.0 / 3.0);
                    lambda1 = lambda3 = C / 3d + p;
                    lambda2 = C / 3 - 2 * p;
                }
                else
                {

                    double th;
                    double th1;
                    double th2;
                    double th3;

                    // Trigonometric form for three distinct roots: p equals sqrt(−M/3) because
                    // N²/4 − q = −M³/27, and the roots are C/3 + 2p cos θ and C/3 − p(cos θ ± √3
                    // sin θ). For diag(1,2,3): C=6, B=11, A=6, so M=−1, N=0, q=−1/27, θ=π/6,
                    // p=1/√3, giving lambda1=3, lambda3=1, lambda2=2.
                    th = Math.Atan2(Math.Sqrt(-q), -N / 2) / 3.0;
                    p = Math.Pow(N * N / 4 - q, 1.0 / 6.0);
                    th1 = Math.Cos(th);
                    th2 = Math.Sin(th);
                    th3 = Math.Sqrt(3.0);

                    double bi = C / 3;
                    lambda2 = bi;
                    lambda3 = bi;
                    lambda1 = bi;
                    lambda1 += 2.0 * p * th1;
                    lambda3 -= p * (th1 + th3 * th2);
                    lambda2 -= p * (th1 - th3 * th2);
                }
            }

            double Ok1 = 0, Ok2 = 0, Ok3 = 0;

            // Orders the roots so the result is (smallest, middle, largest); on ties the first
            // matching branch wins and the values come out the same.
            if ((lambda1 <= lambda2) && (lambda1 <= lambda3))
            {
                Ok1 = lambda1;
                Ok2 = (lambda2 < lambda3 ? lambda2 : lambda3);
                Ok3 = (lambda2 < lambda3 ? lambda3 : lambda2);
            }
            else if ((lambda2 <= lambda1) && (lambda2 <= lambda3))
            {
                Ok1 = lambda2;
                Ok2 = (lambda1 < lambda3 ? lambda1 : lambda3);
                Ok3 = (lambda1 < lambda3 ? lambda3 : lambda1);
            }
            else //lambda3 <=lambda2 , lambda3<=lambda1
            {
                Ok1 = lambda3;
                Ok2 = (lambda1 < lambda2 ? lambda1 : lambda2);
                Ok3 = (lambda1 < lambda2 ? lambda2 : lambda1);
            }

            return new Vector3d(Ok1, Ok2, Ok3);
        }

        // Returns eigenvalues as a vector
        public Vector3d GetMaxEigenvalues()
        {
            // Negating every entry negates the eigenvalues, so the shared steps below return them
            // ascending as (−largest, −middle, −smallest); diag(1,2,3) gives (−3,−2,−1).
            double m11, m12, m13, m22, m23, m33;
            m11 = -this.a;
            m12 = -this.b;
            m22 = -this.d;
            m13 = -this.c;
            m23 = -this.e;
            m33 = -this.f;

            double A, B, C = 0;
            A = m11 * m22 * m33 + 2 * m12 * m13 * m23 - m11 * m23 * m23 - m22 * m13 * m13 - m33 * m12 * m12;
            B = m11 * m22 - m12 * m12 + m11 * m33 - m13 * m13 + m22 * m33 - m23 * m23;
            C = m11 + m22 + m33;

            double M, N = 0;

            M = (3d * B - C * C) / 3d;
            N = (9 * B * C - 2 * C * C * C - 27 * A) / 27d;

            double q = N * N / 4 + M * M * M / 27d;
            double lambda1;
            double lambda2;
            double lambda3;
            if (q > 1e-12)
            {
                lambda1 = lambda2 = lambda3 = m11;
            }
            else
            {
                double p;
                if (q >= 0.0)
                {
                    p = (N > 0.0) ? Math.Pow(N / 2.0, 1.0 / 3.0) : -Math.Pow(-N / 2.0, 1.0 / 3.0);
                    lambda1 = lambda3 = C / 3d + p;
                    lambda2 = C / 3 - 2 * p;
                }
                else
                {

                    double th;
                    double th1;
                    double th2;
                    double th3;

                    th = Math.Atan2(Math.Sqrt(-q), -N / 2) / 3.0;
                    p = Math.Pow(N * N / 4 - q, 1.0 / 6.0);
                    th1 = Math.Cos(th);
                    th2 = Math.Sin(th);
                    th3 = Math.Sqrt(3.0);

                    double bi = C / 3;
                    lambda2 = bi;
                    lambda3 = bi;
                    lambda1 = bi;
                    lambda1 += 2.0 * p * th1;
                    lambda3 -= p * (th1 + th3 * th2);
                    lambda2 -= p * (th1 - th3 * th2);
                }
            }

            double Ok1 = 0, Ok2 = 0, Ok3 = 0;

            if ((lambda1 <= lambda2) && (lambda1 <= lambda3))
            {
                Ok1 = lambda1;
                Ok2 = (lambda2 < lambda3 ? lambda2 : lambda3);
                Ok3 = (lambda2 < lambda3 ? lambda3 : lambda2);
            }
            else if ((lambda2 <= lambda1) && (lambda2 <= lambda3))
            {
                Ok1 = lambda2;
                Ok2 = (lambda1 < lambda3 ? lambda1 : lambda3);
                Ok3 = (lambda1 < lambda3 ? lambda3 : lambda1);
            }
            else //lambda3 <=lambda2 , lambda3<=lambda1
            {
                Ok1 = lambda3;
                Ok2 = (lambda1 < lambda2 ? lambda1 : lambda2);
                Ok3 = (lambda1 < lambda2 ? lambda2 : lambda1);
            }

            return new Vector3d(Ok1, Ok2, Ok3);
        }


        // Returns eigenvector with smallest eigenvalue
        public Vector3d GetMinEigenvector()
        {
            // Works on local copies, so the instance is not changed.
            double m11 = this.a, m12 = this.b, m22 = this.d, m13 = this.c, m23 = this.e, m33 = this.f;
            double a1, a2, a3, maxi;
            Vector3d min = GetEigenvalues();
            a1 = min.x;
            a2 = min.y;
            a3 = min.z;

            // When all three eigenvalues are exactly equal, the matrix is a multiple of the
            // identity and every direction is an eigenvector, so a fixed axis is returned.
            if (a1 == a3 && a1 == a2)
                return new Vector3d(1, 0, 0);

            // Shifting the diagonal by the smallest eigenvalue makes the matrix singular; its null
            // space is the wanted eigenvector direction.
            m11 -= a1;
            m22 -= a1;
            m33 -= a1;

            double n11, n12, n13, n22, n23, n33;
            // These are the cofactors of the shifted matrix, i.e. its adjugate, which is symmetric
            // here; for a rank-two matrix every nonzero row of the adjugate is a multiple of the
            // null vector.
            n11 = m22 * m33 - m23 * m23;
            n12 = m13 * m23 - m12 * m33;
            n13 = m12 * m23 - m13 * m22;
            n22 = m11 * m33 - m13 * m13;
            n23 = m12 * m13 - m23 * m11;
            n33 = m11 * m22 - m12 * m12;

            double l1, l2, l3;
            a1 = n11 * n11 + n12 * n12 + n13 * n13;
            a2 = n12 * n12 + n22 * n22 + n23 * n23;
            a3 = n13 * n13 + n23 * n23 + n33 * n33;
            // Picks the adjugate row with the largest squared length, which suffers least from
            // cancellation, and divides it by its length to return a unit vector whose sign is
            // whatever that row has.
            if ((a1 >= a2) && (a1 >= a3))
            {

                l1 = n11;
                l2 = n12;
                l3 = n13;
                maxi = a1;
            }

            else if ((a2 >= a1) && (a2 >= a3))
            {
                l1 = n12;
                l2 = n22;
                l3 = n23;
                maxi = a2;
            }
            else //a3 >= a2, a3>=1
            {
                l1 = n13;
                l2 = n23;
                l3 = n33;
                maxi = a3;
            }
            maxi = Math.Sqrt(maxi);
            return new Vector3d(l1 / maxi, l2 / maxi, l3 / maxi);
        }

        // Returns eigenvector with biggest eigenvalue
        public Vector3d GetMaxEigenvector()
        {
            // Takes the smallest eigenvalue of the negated matrix, which is minus the largest
            // original one; the shifted matrix is then minus (M − λmax I) with the same null
            // space, so the steps below give a unit eigenvector of the largest eigenvalue.
            double m11 = -this.a, m12 = -this.b, m22 = -this.d, m13 = -this.c, m23 = -this.e, m33 = -this.f;
            double a1, a2, a3, maxi;
            Vector3d min = GetMaxEigenvalues();
            a1 = min.x;
            a2 = min.y;
            a3 = min.z;

            if (a1 == a3 && a1 == a2)
                return new Vector3d(1, 0, 0);

            m11 -= a1;
            m22 -= a1;
            m33 -= a1;

            double n11, n12, n13, n22, n23, n33;
            n11 = m22 * m33 - m23 * m23;
            n12 = m13 * m23 - m12 * m33;
            n13 = m12 * m23 - m13 * m22;
            n22 = m11 * m33 - m13 * m13;
            n23 = m12 * m13 - m23 * m11;
            n33 = m11 * m22 - m12 * m12;

            double l1, l2, l3;
            a1 = n11 * n11 + n12 * n12 + n13 * n13;
            a2 = n12 * n12 + n22 * n22 + n23 * n23;
            a3 = n13 * n13 + n23 * n23 + n33 * n33;
            if ((a1 >= a2) && (a1 >= a3))
            {

                l1 = n11;
                l2 = n12;
                l3 = n13;
                maxi = a1;
            }

            else if ((a2 >= a1) && (a2 >= a3))
            {
                l1 = n12;
                l2 = n22;
                l3 = n23;
                maxi = a2;
            }
            else //a3 >= a2, a3>=1
            {
                l1 = n13;
                l2 = n23;
                l3 = n33;
                maxi = a3;
            }
            maxi = Math.Sqrt(maxi);
            return new Vector3d(l1 / maxi, l2 / maxi, l3 / maxi);
        }

        public bool Invert()
        {
            // Expands the determinant as six signed terms, keeping the positive and negative parts
            // apart so that their ratio measures cancellation.
            double   det, pos, neg, term;
            double[] storing = new double[6];
            pos = neg = 0;
            term = a * d * f; //pos
            if (term > 0)
                pos += term;
            else
                neg += term;
            term = b * e * c;  //pos
            if (term > 0)
                pos += term;
            else
                neg += term;
            term = c * b * e;  //pos
            if (term > 0)
                pos += term;
            else
                neg += term;
            term = -c * d * c; //neg
            if (term > 0)
                pos += term;
            else
                neg += term;
            term = -b * b * f; //neg
            if (term > 0)
                pos += term;
            else
                neg += term;
            term = -a * e * e; //neg
            if (term > 0)
                pos += term;
            else
                neg += term;
            // term compares det with the total magnitude of its terms. The !(>=) form also rejects
            // NaN, which appears when every term is zero and 0/0 is taken; a singular or nearly
            // singular matrix returns false and stays unchanged.
            det = pos + neg;
            term = det / (pos - neg);
            if (!(Math.Abs(term) >= 1e-15))
                return false;
            // The inverse is the adjugate divided by det. All six entries are computed from the
            // old values into storing before any field is overwritten, since each formula reads
            // several fields; storing 0 to 5 go to a, b, d, c, e, f.
            storing[0] =  (d * f - e * e) / det;
            storing[1] = -(b * f - e * c) / det;
            storing[2] =  (a * f - c * c) / det;
            storing[3] =  (b * e - d * c) / det;
            storing[4] = -(a * e - b * c) / det;
            storing[5] =  (a * d - b * b) / det;
            a = storing[0];
            b = storing[1];
            d = storing[2];
            c = storing[3];
            e = storing[4];
            f = storing[5];
            return true;
        }
    }
}
