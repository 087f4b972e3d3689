/*
 * Symmetric 3×3 and 4×4 matrices of doubles, each storing only its upper triangle in named fields
 * and reading the mirrored lower half from those same fields in its matrix-vector product. Both
 * can be built as an outer product v·vᵀ of a vector and summed with Add or +, so a sum of such
 * terms can be accumulated in place. SymMatrix3d adds a closed-form eigen solver: the eigenvalue
 * methods solve the characteristic cubic, and the eigenvector methods call the matching eigenvalue
 * method before taking a cofactor row as the null vector. Each Invert overwrites the matrix only
 * after its checks pass and otherwise returns false with the fields unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Emgu.CV;
using Emgu.CV.Structure;

using System;
using System.Xml.Serialization;

namespace MyGeometry
{
    /// <summary>
    /// Each mirrored pair of entries shares one field, so every operation here keeps the matrix
    /// symmetric; an unsymmetric matrix cannot be stored.
    /// </summary>
    public class SymMatrix3d
    {
        public double a; //[0],a11
        public double b; //[0,1],a12, a21
        public double c; //[0,2],a13, a31
        public double d; //[4],a22
        public double e; //[1,2],a23, a32
        public double f; //[8],a33

        public SymMatrix3d()
        {
            d = e = f = 0d;
            a = b = c = 0d;
        }
        public SymMatrix3d(Vector3d v)
            : this(v.x, v.y, v.z)
        {
        }
        /// <summary>
        /// Outer product v·vᵀ; for example (1,2,3) gives a=1, b=2, c=3, d=4, e=6, f=9, a rank-one
        /// matrix with eigenvalues 0, 0 and |v|².
        /// </summary>
        public SymMatrix3d(double x, double y, double z)
        {
            a = x * x; b = x * y; c = x * z;
            d = y * y; e = y * z;
            f = z * z;
        }
        public SymMatrix3d(double a, double b, double c, double d, double e, double f)
        {
            this.a = a; this.b = b; this.c = c;
            this.d = d; this.e = e; this.f = f;
        }

        /// <summary>
        /// Mutates this instance, unlike the operators below, which each return a new matrix and
        /// leave both operands as they were.
        /// </summary>
        public void Add(SymMatrix3d other)
        {
            a += other.a; b += other.b; c += other.c;
            d += other.d; e += other.e; f += other.f;
        }
        public static SymMatrix3d operator +(SymMatrix3d m, SymMatrix3d other)
        {
            return new SymMatrix3d(m.a + other.a,
                m.b + other.b, m.c + other.c, m.d + other.d, m.e + other.e, m.f + other.f
            );
        }
        public static SymMatrix3d operator -(SymMatrix3d m, SymMatrix3d other)
        {
            return new SymMatrix3d(m.a - other.a,
                m.b - other.b, m.c - other.c, m.d - other.d, m.e - other.e, m.f - other.f
            );
        }
        public static SymMatrix3d operator *(SymMatrix3d m, double other)
        {
            return new SymMatrix3d(
              m.a * other, m.b * other, m.c * other,
              m.d * other, m.e * other, m.f * other
            );
        }
        public static SymMatrix3d operator /(SymMatrix3d m, double other)
        {
            return new SymMatrix3d(
              m.a / other, m.b / other, m.c / other,
              m.d / other, m.e / other, m.f / other
            );
        }
        /// <summary>
        /// Full symmetric product: b, c and e each appear twice, once as the upper entry and once
        /// as its mirrored lower entry.
        /// </summary>
        public static Vector3d operator *(SymMatrix3d m, Vector3d other)
        {
            return new Vector3d(
              m.a * other.x + m.b * other.y + m.c * other.z,
              m.b * other.x + m.d * other.y + m.e * other.z,
              m.c * other.x + m.e * other.y + m.f * other.z
            );
        }

        /// <summary>
        /// Returns all three eigenvalues sorted ascending in x, y, z, solving λ³ − tr·λ² + p_·λ −
        /// q_ = 0 in closed form by the shift λ = t + tr/3 to a depressed cubic t³ + p·t + q = 0,
        /// then choosing the Cardano or the trigonometric form by the sign of the discriminant.
        /// </summary>
        public Vector3d GetEigenvalues()
        {
            Vector3d eigenvalues = new Vector3d();

            double m00 = this.a, m01 = this.b, m11 = this.d;
            double m02 = this.c, m12 = this.e, m22 = this.f;
            // q_ is the determinant and p_ is the sum of the three principal 2×2 minors, the
            // coefficients of the characteristic polynomial.
            double q_ = m00 * m11 * m22 + 2d * m01 * m02 * m12 - m00 * m12 * m12 - m11 * m02 * m02 - m22 * m01 * m01;
            double p_ = m00 * m11 - m01 * m01 + m00 * m22 - m02 * m02 + m11 * m22 - m12 * m12;
            double tr_ = m00 + m11 + m22;

            // Depressed-cubic coefficients: p = p_ − tr²/3 and q = (9·p_·tr − 2·tr³ − 27·q_)/27.
            double p = (3d * p_ - tr_ * tr_) / 3d;
            double q = (9d * p_ * tr_ - 2d * tr_ * tr_ * tr_ - 27d * q_) / 27d;

            // The discriminant is q²/4 + p³/27. Values up to 1e-12 are treated as zero, so small
            // positive rounding noise reaches the double-root branch; above that tolerance the
            // method returns m00 in all three components without solving.
            double discriminant = q * q / 4d + p * p * p / 27d;
            if (discriminant > +0.000000000001d)
            { //one solution
                eigenvalues.x = eigenvalues.y = eigenvalues.z = m00;
                return eigenvalues;
            }

            double lambda1, lambda2, lambda3, phi, pow1_3, m_, sqrt3;
            double x1r, x2r, x3r;

            if (discriminant >= 0d)
            {
                // The cube root is taken of |q/2| and the sign is restored, because Math.Pow
                // returns NaN for a negative base with a fractional exponent. The roots are then t
                // = ∛(q/2) twice and t = −2·∛(q/2).
                pow1_3 = (q > 0d) ? Math.Pow(q / 2d, 0.3333333333333333d) : -Math.Pow(-q / 2d, 0.3333333333333333d);
                lambda1 = lambda2 = tr_ / 3d + pow1_3; //double root
                lambda3 = tr_ / 3d - 2d * pow1_3;
            }
            else
            { //three real solutions
                // m_ = (q²/4 − disc)^(1/6) equals √(−p/3), and phi is one third of the angle of
                // −q/2 + i·√(−disc).
                phi = Math.Atan2(Math.Sqrt(-discriminant), -q / 2d) / 3d;
                m_ = Math.Pow(q * q / 4d - discriminant, 0.16666666666666666d);

                sqrt3 = Math.Sqrt(3d);
                double tr_3 = tr_ / 3d;
                double cosp = Math.Cos(phi), sinp = Math.Sin(phi);
                // Example diag(1,2,3): tr = 6, p_ = 11, q_ = 6, so p = −1, q = 0, disc = −1/27,
                // phi = π/6 and m_ = 1/√3; the roots come out 3, 1 and 2, which the sort below
                // turns into (1, 2, 3).
                x1r = tr_3; x2r = tr_3; x3r = tr_3;
                x1r += 2d * m_ * cosp;
                x2r -= m_ * (cosp + sqrt3 * sinp);
                x3r -= m_ * (cosp - sqrt3 * sinp);

                lambda1 = x1r; lambda2 = x2r; lambda3 = x3r;
            }

            double minEig, midEig, maxEig;
            // Ties go to the earliest lambda that is not larger than the others, so exactly one
            // branch fills min, mid and max.
            if (lambda1 <= lambda2 && lambda1 <= lambda3)
            {
                minEig = lambda1;
                midEig = (lambda2 < lambda3) ? lambda2 : lambda3;
                maxEig = (lambda2 < lambda3) ? lambda3 : lambda2;
            }
            else if (lambda2 <= lambda1 && lambda2 <= lambda3)
            {
                minEig = lambda2;
                midEig = (lambda1 < lambda3) ? lambda1 : lambda3;
                maxEig = (lambda1 < lambda3) ? lambda3 : lambda1;
            }
            else
            {
                minEig = lambda3;
                midEig = (lambda1 < lambda2) ? lambda1 : lambda2;
                maxEig = (lambda1 < lambda2) ? lambda2 : lambda1;
            }
            eigenvalues.x = minEig;
            eigenvalues.y = midEig;
            eigenvalues.z = maxEig;

            return eigenvalues;
        }

        /// <summary>
        /// Runs the same solver on the negated matrix, so it returns the eigenvalues of −M sorted
        /// ascending, and x is minus the largest eigenvalue of M; diag(1,2,3) gives (−3, −2, −1).
        /// In the one-root branch every component is −a.
        /// </summary>
        public Vector3d GetMaxEigenvalues()
        {
            Vector3d eigenvalues = new Vector3d();

            double m00 = -(this.a), m01 = -(this.b), m11 = -(this.d);
            double m02 = -(this.c), m12 = -(this.e), m22 = -(this.f);
            double q_ = m00 * m11 * m22 + 2d * m01 * m02 * m12 - m00 * m12 * m12 - m11 * m02 * m02 - m22 * m01 * m01;
            double p_ = m00 * m11 - m01 * m01 + m00 * m22 - m02 * m02 + m11 * m22 - m12 * m12;
            double tr_ = m00 + m11 + m22;

            double p = (3d * p_ - tr_ * tr_) / 3d;
            double q = (9d * p_ * tr_ - 2d * tr_ * tr_ * tr_ - 27d * q_) / 27d;

            double discriminant = q * q / 4d + p * p * p / 27d;
            if (discriminant > +0.000000000001d)
            { //one solution
                eigenvalues.x = eigenvalues.y = eigenvalues.z = m00;
                return eigenvalues;
            }

            double lambda1, lambda2, lambda3, phi, pow1_3, m_, sqrt3;
            double x1r, x2r, x3r;

            if (discriminant >= 0d)
            {
                pow1_3 = (q > 0d) ? Math.Pow(q / 2d, 0.3333333333333333d) : -Math.Pow(-q / 2d, 0.3333333333333333d);
                lambda1 = lambda2 = tr_ / 3d + pow1_3; //double root
                lambda3 = tr_ / 3d - 2d * pow1_3;
            }
            else
            { //three real solutions
                phi = Math.Atan2(Math.Sqrt(-discriminant), -q / 2d) / 3d;
                m_ = Math.Pow(q * q / 4d - discriminant, 0.16666666666666666d);

                sqrt3 = Math.Sqrt(3d);
                double tr_3 = tr_ / 3d;
                double cosp = Math.Cos(phi), sinp = Math.Sin(phi);
                x1r = tr_3; x2r = tr_3; x3r = tr_3;
                x1r += 2d * m_ * cosp;
                x2r -= m_ * (cosp + sqrt3 * sinp);
                x3r -= m_ * (cosp - sqrt3 * sinp);

                lambda1 = x1r; lambda2 = x2r; lambda3 = x3r;
            }

            double minEig, midEig, maxEig;
            if (lambda1 <= lambda2 && lambda1 <= lambda3)
            {
                minEig = lambda1;
                midEig = (lambda2 < lambda3) ? lambda2 : lambda3;
                maxEig = (lambda2 < lambda3) ? lambda3 : lambda2;
            }
            else if (lambda2 <= lambda1 && lambda2 <= lambda3)
            {
                minEig = lambda2;
                midEig = (lambda1 < lambda3) ? lambda1 : lambda3;
                maxEig = (lambda1 < lambda3) ? lambda3 : lambda1;
            }
            else
            {
                minEig = lambda3;
                midEig = (lambda1 < lambda2) ? lambda1 : lambda2;
                maxEig = (lambda1 < lambda2) ? lambda2 : lambda1;
            }
            eigenvalues.x = minEig;
            eigenvalues.y = midEig;
            eigenvalues.z = maxEig;

            return eigenvalues;
        }
        public Vector3d GetMinEigenvector()
        {
            Vector3d eigenVector = new Vector3d();

            // a12 to a17 are local aliases of a, b, c, d, e, f in that order, so a12, a15 and a17
            // are the diagonal.
            double a12 = this.a, a13 = this.b, a14 = this.c, a15 = this.d, a16 = this.e, a17 = this.f;

            Vector3d eigenvalues = GetEigenvalues();

            double e1, e2, e3; double l1, l2, l3, if1, if2, if3, ma_p;
            double d1, d2, d3, s1, s2, s3, ma;

            e1 = eigenvalues.x; e2 = eigenvalues.y; e3 = eigenvalues.z;
            // Eigenvalues that are exactly equal make every direction an eigenvector, and (1,0,0)
            // is returned.
            if (e1 == e3 && e1 == e2)
            {
                eigenVector.x = 1; eigenVector.y = 0; eigenVector.z = 0;
                return eigenVector;
            }


            a12 -= e1; a15 -= e1; a17 -= e1;
            // Cofactors of the shifted matrix: (s1, s2, d3) is row 0 of the adjugate, (s2, d1, d2)
            // is row 1 and (d3, d2, s3) is row 2.
            s1 = a15 * a17 - a16 * a16; s2 = a14 * a16 - a13 * a17; d3 = a13 * a16 - a14 * a15;
            d1 = a12 * a17 - a14 * a14; d2 = a13 * a14 - a16 * a12; s3 = a12 * a15 - a13 * a13;

            l1 = s1 * s1 + s2 * s2 + d3 * d3;
            l2 = s2 * s2 + d1 * d1 + d2 * d2;
            l3 = d3 * d3 + d2 * d2 + s3 * s3;

            // Some rows can vanish. For diag(1,2,3) the shift by 1 gives diag(0,1,2), whose rows
            // are (2,0,0), (0,0,0) and (0,0,0). Taking the row with the largest squared length
            // picks (2,0,0), and dividing by √4 yields (1,0,0).
            if (l1 >= l2 && l1 >= l3)
            {
                if1 = s1; if2 = s2; if3 = d3; ma_p = l1;
            }
            else if (l2 >= l1 && l2 >= l3)
            {
                if1 = s2; if2 = d1; if3 = d2; ma_p = l2;
            }

            else
            {
                if1 = d3; if2 = d2; if3 = s3; ma_p = l3;

            }
            ma = Math.Sqrt(ma_p);
            eigenVector.x = if1 / ma; eigenVector.y = if2 / ma; eigenVector.z = if3 / ma;
            return eigenVector;
        }

        /// <summary>
        /// Mirror of GetMinEigenvector on −M. Its smallest eigenvalue is −λmax of M, and −M − e1·I
        /// = −(M − λmax·I) has the same null space, so the result is M's unit eigenvector for its
        /// largest eigenvalue. For diag(1,2,3) the shifted matrix is diag(2,1,0) and the chosen row
        /// gives (0,0,1); the sign of the result is whatever the chosen row gives.
        /// </summary>
        public Vector3d GetMaxEigenvector()
        {
            Vector3d eigenVector = new Vector3d();

            double a12 = -(this.a), a13 = -(this.b), a14 = -(this.c), a15 = -(this.d), a16 = -(this.e), a17 = -(this.f);

            Vector3d eigenvalues = GetMaxEigenvalues();

            double e1, e2, e3; double l1, l2, l3, if1, if2, if3, ma_p;
            double d1, d2, d3, s1, s2, s3, ma;

            e1 = eigenvalues.x; e2 = eigenvalues.y; e3 = eigenvalues.z;
            if (e1 == e3 && e1 == e2)
            {
                eigenVector.x = 1; eigenVector.y = 0; eigenVector.z = 0;
                return eigenVector;
            }


            a12 -= e1; a15 -= e1; a17 -= e1;
            s1 = a15 * a17 - a16 * a16; s2 = a14 * a16 - a13 * a17; d3 = a13 * a16 - a14 * a15;
            d1 = a12 * a17 - a14 * a14; d2 = a13 * a14 - a16 * a12; s3 = a12 * a15 - a13 * a13;

            l1 = s1 * s1 + s2 * s2 + d3 * d3;
            l2 = s2 * s2 + d1 * d1 + d2 * d2;
            l3 = d3 * d3 + d2 * d2 + s3 * s3;

            if (l1 >= l2 && l1 >= l3)
            {
                if1 = s1; if2 = s2; if3 = d3; ma_p = l1;
            }
            else if (l2 >= l1 && l2 >= l3)
            {
                if1 = s2; if2 = d1; if3 = d2; ma_p = l2;
            }

            else
            {
                if1 = d3; if2 = d2; if3 = s3; ma_p = l3;

            }
            ma = Math.Sqrt(ma_p);
            eigenVector.x = if1 / ma; eigenVector.y = if2 / ma; eigenVector.z = if3 / ma;
            return eigenVector;
        }

        /// <summary>
        /// Replaces the matrix with adjugate divided by determinant, and returns false without
        /// changes when the determinant is tiny relative to its own terms.
        /// </summary>
        public Boolean Invert()
        {
            // The local d shadows the field d, so this method reaches the field as this.d.
            double s, s1, s2, d;
            double[] HT = new double[6];
            s1 = s2 = 0d;

            // The six determinant terms, a·d·f + 2·b·c·e − c²·d − b²·f − a·e², are summed with
            // positive terms in s1 and the rest in s2.
            d = a * this.d * f;
            if (d > 0) s1 += d; else s2 += d;
            d = b * e * c;
            if (d > 0) s1 += d; else s2 += d;
            d = c * b * e;
            if (d > 0) s1 += d; else s2 += d;
            d = -c * this.d * c;
            if (d > 0) s1 += d; else s2 += d;
            d = -b * b * f;
            if (d > 0) s1 += d; else s2 += d;
            d = -a * e * e;
            if (d > 0) s1 += d; else s2 += d;
            s = s1 + s2;
            // Because s1 ≥ 0 ≥ s2, d = det/(s1 − s2) lies in [−1, 1]; the identity gives 1/1 = 1.
            // The negated test also rejects NaN, for example for the zero matrix, where 0/0
            // occurs.
            d = s / (s1 - s2);
            if (!(Math.Abs(d) >= 1e-15))
                return false;


            // Results go into HT first because every formula reads the original fields; writing
            // them back one at a time would mix old and new values.
            HT[0] = (this.d * f - e * e) / s;//xx
            HT[1] = -(b * f - e * c) / s;//xy
            HT[2] = (a * f - c * c) / s;//yy
            HT[3] = (b * e - this.d * c) / s;//xz
            HT[4] = -(a * e - b * c) / s;//yz
            HT[5] = (a * this.d - b * b) / s;//zz

            a = HT[0]; b = HT[1]; this.d = HT[2]; c = HT[3]; e = HT[4]; f = HT[5];

            return true;
        }
    }

    /// <summary>
    /// Upper triangle row by row: a, b, c, d are m00 to m03; e, f, g are m11 to m13; h and i are
    /// m22 and m23; and j is m33. This is the order in which the vector product below reads them.
    /// </summary>
    public class SymMatrix4d
    {
        public double
          a, b,
          c, d,
          e, f, g;
        public double
          h, i,
          j;

        public SymMatrix4d()
        {
            j = i = h = g = f = e = d = c = b = a = 0d;
        }
        public SymMatrix4d(Vector4d v)
            : this(v.x, v.y, v.z, v.w)
        {
        }
        public SymMatrix4d(double x, double y, double z, double w)
        {
            a = x * x; b = x * y; c = x * z; d = x * w;
            e = y * y; f = y * z; g = y * w;
            h = z * z; i = z * w;
            j = w * w;
        }
        public SymMatrix4d(double a, double b, double c, double d, double e,
                            double f, double g, double h, double i, double j)
        {
            this.a = a; this.b = b; this.c = c; this.d = d;
            this.e = e; this.f = f; this.g = g;
            this.h = h; this.i = i;
            this.j = j;
        }

        public void Add(SymMatrix4d other)
        {
            a += other.a; b += other.b;
            c += other.c; d += other.d;
            e += other.e; f += other.f;
            g += other.g; h += other.h;
            i += other.i; j += other.j;
        }
        public static SymMatrix4d operator +(SymMatrix4d m, SymMatrix4d other)
        {
            return new SymMatrix4d(m.a + other.a, m.b + other.b,
             m.c + other.c, m.d + other.d, m.e + other.e,
             m.f + other.f, m.g + other.g, m.h + other.h,
             m.i + other.i, m.j + other.j
            );
        }
        public static SymMatrix4d operator *(SymMatrix4d m, double other)
        {
            return new SymMatrix4d(m.a * other, m.b * other,
             m.c * other, m.d * other, m.e * other,
             m.f * other, m.g * other, m.h * other,
             m.i * other, m.j * other
            );
        }
        public static Vector4d operator *(SymMatrix4d m, Vector4d other)
        {
            return new Vector4d(
              m.a * other.x + m.b * other.y + m.c * other.z + m.d * other.w,
              m.b * other.x + m.e * other.y + m.f * other.z + m.g * other.w,
              m.c * other.x + m.f * other.y + m.h * other.z + m.i * other.w,
              m.d * other.x + m.g * other.y + m.i * other.z + m.j * other.w
            );
        }

        /// <summary>
        /// Inverts in place through an LDLᵀ factorization whose pivots i11, d1, d2 and d3 form D.
        /// Any pivot ≤ 0 returns false before a field is written, so only positive definite
        /// matrices are inverted. The inverse is assembled as L⁻ᵀ·D⁻¹·L⁻¹.
        /// </summary>
        public bool Invert()
        {
            double i11 = a, i12 = b, i13 = c, i14 = d;
            double i22 = e, i23 = f, i24 = g;
            double i33 = h, i34 = i;
            double i44 = j;
            if (i11 <= 0)
                return false;

            double i11rcp = 1 / i11;
            double a01 = i12;
            // a01j, a02j and a03j are the entries of L below the first pivot, that is, row 0
            // scaled by 1/i11.
            double a01j = a01 * i11rcp;
            double a02 = i13;
            double a02j = a02 * i11rcp;
            double a03 = i14;
            double a03j = a03 * i11rcp;

            double d1 = i22 - a01 * a01j;
            if (d1 <= 0)
                return false;
            double d1rcp = 1 / d1;
            double b12 = i23 - a01 * a02j;
            double b12d1rcp = b12 * d1rcp;
            double b13 = i24 - a01 * a03j;
            double b13d1rcp = b13 * d1rcp;

            double d2 = i33 - a02 * a02j - b12 * b12d1rcp;
            if (d2 <= 0)
                return false;
            double d2rcp = 1 / d2;
            double c13 = i34 - a02 * a03j - b12 * b13d1rcp;
            double c13d2rcp = c13 * d2rcp;

            double d3 = i44 - a03 * a03j - b13 * b13d1rcp - c13 * c13d2rcp;
            if (d3 <= 0)
                return false;
            double d3rcp = 1 / d3;

            // b31 is entry (3,1) of L⁻¹, b32 is entry (4,2) and b42 is entry (4,1); the entries
            // next to the diagonal are −a01j, −b12d1rcp and −c13d2rcp.
            double b31 = a01j * b12d1rcp - a02j;
            double b32 = b12d1rcp * c13d2rcp - b13d1rcp;
            double b42 = c13d2rcp * a02j - b32 * a01j - a03j;

            // Each entry sums (L⁻¹)ₖᵣ·(L⁻¹)ₖₛ/dₖ over k; for example, diag(2,4,5,10) has all
            // off-diagonal terms zero and yields a=0.5, e=0.25, h=0.2 and j=0.1.
            a = i11rcp + -a01j * (-a01j * d1rcp) + b31 * (b31 * d2rcp) + b42 * (b42 * d3rcp);
            b = -a01j * d1rcp + b31 * (-b12d1rcp * d2rcp) + b42 * (b32 * d3rcp);
            e = d1rcp + -b12d1rcp * (-b12d1rcp * d2rcp) + b32 * (b32 * d3rcp);
            c = b31 * d2rcp + b42 * (-c13d2rcp * d3rcp);
            f = -b12d1rcp * d2rcp + b32 * (-c13d2rcp * d3rcp);
            h = d2rcp + -c13d2rcp * (-c13d2rcp * d3rcp);
            d = b42 * d3rcp;
            g = b32 * d3rcp;
            i = -c13d2rcp * d3rcp;

            j = d3rcp;

            return true;
        }
    }
}
