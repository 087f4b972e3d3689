/*
 * Pairs two objects under one ergonomic constraint kind and value. One constructor links two
 * PolyProxy boxes and the other links two MeshComponent parts, so the unused pair stays null. The
 * remaining fields keep their defaults unless assigned directly.
 */
using MyGeometry;

namespace SmartArrangement
{
	public class ErgonomicConstraint
	{
		public MeshComponent mc1 = null;

		public MeshComponent mc2 = null;

		public PolyProxy box1 = null;

		public PolyProxy box2 = null;

		public Polygon plg1 = null;

		public Polygon plg2 = null;

		public Vector3d refvector;

		public int axisIndex1 = 0;

		public int sign = 1;

		public int refidnex = 0;

		public double value = 0.0;

		public ErgonomicConstraintType type = ErgonomicConstraintType.None;

		public ErgonomicConstraint(PolyProxy b1, PolyProxy b2, ErgonomicConstraintType t, double val)
		{
			type = t;
			box1 = b1;
			box2 = b2;
			value = val;
		}

		public ErgonomicConstraint(MeshComponent m1, MeshComponent m2, ErgonomicConstraintType t, double val)
		{
			type = t;
			mc1 = m1;
			mc2 = m2;
			value = val;
		}
	}
}
