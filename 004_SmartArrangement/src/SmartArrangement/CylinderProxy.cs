/*
 * Builds a cylinder proxy from a Cylinder mesh created with argument 4, storing it as both the
 * original and the fitted mesh. Its key points are split in half into two feature curves at
 * indices 0 and 1; an odd count puts the extra point in the second curve.
 */
using System.Collections.Generic;
using MyGeometry;
using System.Windows.Forms;

namespace SmartArrangement
{
    public class CylinderProxy : Proxy
    {
        public CylinderProxy()
        {
            Cylinder cylinder = new Cylinder(4);
            this.OrigMesh = cylinder.GetMesh();
            this.FitMesh = cylinder.GetMesh();
            this.type = ProxyType.Cylinder;
            // startPosition and initialPosition each get their own clone of the original
            // positions, so writing to one array does not change the other.
            this.startPosition = this.OrigMesh.VertexPos.Clone() as double[];
            this.initialPosition = this.OrigMesh.VertexPos.Clone() as double[];

            this.numrow = cylinder.numrow;
            this.numsec = cylinder.numsec;

            featuredCurves = new List<FeatureCurve>();

            int keyPointTotalCount = cylinder.keyPoints.Count;
            int keyPointHalfCount = keyPointTotalCount / 2;
            // top side
            FeatureCurve topSide = new FeatureCurve(this, 0);
            int i;
            KeyPoint kp;
            for (i = 0; i < keyPointHalfCount; i++)
            {
                kp = new KeyPoint(this, cylinder.keyPoints[i]);
                topSide.keyPoints.Add(kp);
            }
            FeatureCurve bottomSide = new FeatureCurve(this, 1);
            for (i = keyPointHalfCount; i < keyPointTotalCount; i++)
            {
                kp = new KeyPoint(this, cylinder.keyPoints[i]);
                bottomSide.keyPoints.Add(kp);
            }

            featuredCurves.Add(topSide);
            featuredCurves.Add(bottomSide);

        }
    }
}
