/*
 * Stores a center point and an axis as given, without normalizing or checking either.
 */
using MyGeometry;

namespace SmartArrangement
{
    public class Symmetry
    {
        public Vector3d center;
        public Vector3d axis;

        public Symmetry(Vector3d c, Vector3d ax)
        {
            this.center = c;
            this.axis = ax;
        }
    }

}
