/*
 * Builds a sphere proxy from a Sphere mesh created with argument 16 and puts all of the sphere's
 * key points, in their original order, into a single feature curve at index 0.
 */
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public class SphereProxy : Proxy
    {

        /// <summary>
        /// The constructor does not read this field; it passes the literal 16 to Sphere directly.
        /// </summary>
        public int level = 16;

        public SphereProxy()
        {
            Sphere sphere = new Sphere(16);
            this.OrigMesh = sphere.GetMesh();
            this.FitMesh = sphere.GetMesh();
            this.type = ProxyType.Sphere;
            this.startPosition = this.OrigMesh.VertexPos.Clone() as double[];
            this.initialPosition = this.OrigMesh.VertexPos.Clone() as double[];

            featuredCurves = new List<FeatureCurve>();
            FeatureCurve curve1 = new FeatureCurve(this, 0);
            int count = sphere.keyPoints.Count;
            for (int i = 0; i < count; ++i)
            {
                int initialIndex = sphere.keyPoints[i];
                KeyPoint kp = new KeyPoint(this, initialIndex);
                curve1.keyPoints.Add(kp);
            }

            featuredCurves.Add(curve1); 
        }


    }
}
