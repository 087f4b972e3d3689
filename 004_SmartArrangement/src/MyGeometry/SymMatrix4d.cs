/*
 * Stores a symmetric 4x4 matrix in ten doubles and provides entrywise sum and scaling, a
 * matrix-vector product and in-place inversion. Invert factors the matrix as L D Lᵀ with a unit
 * lower-triangular L, refuses any matrix with a non-positive pivot, then assembles the inverse
 * from the factors.
 */
namespace MyGeometry
{
    public class SymMatrix4d
    {
        /// <summary>
        /// Layout is [[a,b,c,d],[b,e,f,g],[c,f,h,i],[d,g,i,j]], as operator* reads it.
        /// </summary>
        public double a, b, c, d, e, f, g, h, i, j;
        public SymMatrix4d()
        {
            a = b = c = d = e = f = g = h = i = j = 0;
        }

        public SymMatrix4d(Vector4d v)
            : this(v.x, v.y, v.z, v.w)
        { }

        /// <summary>
        /// Builds the outer product of (x,y,z,w) with itself, a rank-one matrix.
        /// </summary>
        public SymMatrix4d(double x, double y, double z, double w)
        {
            a = x * x;
            b = x * y;
            c = x * z;
            d = x * w;
            e = y * y;
            f = y * z;
            g = y * w;
            h = z * z;
            i = z * w;
            j = w * w;

        }

        public SymMatrix4d(double a, double b, double c, double d, double e, double f, double g, double h, double i, double j)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
            this.g = g;
            this.h = h;
            this.i = i;
            this.j = j;
        }

        public void Add(SymMatrix4d other)
        {
            a += other.a;
            b += other.b;
            c += other.c;
            d += other.d;
            e += other.e;
            f += other.f;
            g += other.g;
            h += other.h;
            i += other.i;
            j += other.j;
        }

        public static SymMatrix4d operator+(SymMatrix4d m, SymMatrix4d other) {
            return new SymMatrix4d(
                m.a + other.a, m.b + other.b, m.c + other.c, m.d + other.d,
                m.e + other.e, m.f + other.f, m.g + other.g, 
                m.h + other.h, m.i + other.i,
                m.j + other.j);
        }

        public static SymMatrix4d operator*(SymMatrix4d m, double other) {
            return new SymMatrix4d(
                m.a * other, m.b * other, m.c * other, m.d * other,
                m.e * other, m.f * other, m.g * other, m.h * other, m.i * other,
                m.j * other);
        }

        public static Vector4d operator*(SymMatrix4d m, Vector4d other) {
            return new Vector4d(
                m.a * other.x + m.b * other.y + m.c * other.z + m.d * other.w, 
                m.b * other.x + m.e * other.y + m.f * other.z + m.g * other.w, 
                m.c * other.x + m.f * other.y + m.h * other.z + m.i * other.w, 
                m.d * other.x + m.g * other.y + m.i * other.z + m.j * other.w);
        }

        public bool Invert()
        {
            // Only positive definite matrices are inverted: the pivots a, E, H and J form the
            // diagonal of D and each must be positive. On false no field has been changed yet.
            if (a <= 0)
                return false;

            // Ai, Ei, Hi and Ji are pivot reciprocals; Mi, Ni and Oi fill column one of L below
            // its diagonal, Pi and Qi column two, and Ri column three.
            double Ai = 1.0 / a;
            double B = b;
            double Mi = b * Ai;
            double C = c;
            double Ni = c * Ai;
            double D = d;
            double Oi = d * Ai;

            double E = e - B * Mi;
            if (E <= 0)
                return false;
            double   Ei = 1 / E;
            double F = f - B * Ni;
            double Pi = F * Ei;
            double G = g - B * Oi;
            double Qi = G * Ei;
            double H = h - C * Ni - F * Pi;
            if (H <= 0)
                return false;
            double Hi = 1 / H;
            double I = i - C * Oi - F * Qi;
            double Ri = I * Hi;
            double J = j - D * Oi - G * Qi - I * Ri;

            if (J <= 0)
                return false;
            double Ji = 1 / J;
            // C, G and D are reused for the off-diagonal entries of L's inverse. The ten
            // assignments form L⁻ᵀ D⁻¹ L⁻¹ from locals only, so their order does not matter; for
            // diag(2,4,5,10) every L entry is 0 and the result is diag(0.5,0.25,0.2,0.1).
            C = Mi * Pi - Ni;
            G = Pi * Ri - Qi;
            D = Ri * Ni - G * Mi - Oi;
            a = Ai + -Mi * (-Mi * Ei) + C * (C * Hi) + D * (D * Ji);
            b = -Mi * Ei + C * (-Pi * Hi) + D * (G * Ji);
            e = Ei + -Pi * (-Pi * Hi) + G * (G * Ji);
            c = C * Hi + D * (-Ri * Ji);
            f = -Pi * Hi + G * (-Ri * Ji);
            h = Hi + -Ri * (-Ri * Ji);
            d = D * Ji;
            g = G * Ji;
            i = -Ri * Ji;
            j = Ji;
            return true;
        }
    }
}
