/*
 * Point tied to a host proxy and an index, with a position, optional encoding references and
 * values a, b and r. The constructor sets only host and index; everything else stays null, −1 or
 * 0.
 */
using MyGeometry;

using Jitter.Collision.Shapes;

namespace SmartArrangement
{
    public class KeyPoint
    {
        public int index = -1;
        public Proxy hostProxy = null;

        public Vector3d pos;

        public FeatureCurve encodeCurve = null;
        public Proxy encodeProxy = null;
        public int encodePointIndex = -1;

        // for coordinate system convert
        public double a = 0;
        public double b = 0;
        public double r = 0;

        public KeyPoint(Proxy p, int i)
        {
            hostProxy = p;
            index = i;
        }
    }
}
