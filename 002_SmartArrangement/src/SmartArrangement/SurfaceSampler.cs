/*
 * Samples points on a triangle mesh surface. CreateRandom walks the triangles in shuffled order
 * and places random points in each, with the count per triangle set by its share of the total
 * area, using the instance Random for positions inside each triangle. GetUniformSampling draws
 * twenty times the requested count of such points from the stored mesh. It then keeps a spread-out
 * subset by farthest-point selection: each pick is the candidate whose distance to its nearest
 * already-chosen seed is largest.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public class SurfaceSampler
    {
        public SurfaceSampler(MyGeometry.Mesh m)
        {
            mesh = m;
            scalar = new Random();
        }
        MyGeometry.Mesh mesh = null;
        Random scalar = null;
        /// <summary>
        /// Face fId's three vertex indices sit at FaceIndex[fId*3] to FaceIndex[fId*3+2], and each
        /// vertex's coordinates start at VertexPos[index*3].
        /// </summary>
        Vector3d ShapePoint(MyGeometry.Mesh mesh, int fId, double t0, double t1)
        {
            int fIdx = fId*3;
            Vector3d v0 = new Vector3d(mesh.VertexPos, mesh.FaceIndex[fIdx + 0] * 3);
            Vector3d v1 = new Vector3d(mesh.VertexPos, mesh.FaceIndex[fIdx + 1] * 3);
            Vector3d v2 = new Vector3d(mesh.VertexPos, mesh.FaceIndex[fIdx + 2] * 3);
            // Barycentric weights t0, t1 and 1-t0-t1 always sum to 1, so with t0+t1<=1 the result lies
            // inside the triangle; e.g. t0=0.5, t1=0.25 gives 0.5*v0 + 0.25*v1 + 0.25*v2.
            return t0 * v0 + t1 * v1 + (1 - t0 - t1) * v2;
        }

        double RNRandomScalar()
        {
            return scalar.NextDouble();
        }
        public List<Vector3d> CreateRandom(MyGeometry.Mesh mesh, int nPnts)
        {
            int nFaces = mesh.FaceCount;
            double[] fArea = new double[nFaces];
            double totalArea = 0;
            for (int i = 0; i < nFaces; i++)
            {
                fArea[i] = mesh.ComputeFaceArea(i);
                totalArea += fArea[i];
            }
            List<int> lShuffledFIds = new List<int>();
            for (int i = 0; i < nFaces; i++)
                lShuffledFIds.Add(i);
            Random r = new Random();
            // Each position is swapped with a random one, which scrambles the visiting order;
            // point counts per face still depend on area alone.
            for (int i = 0; i < nFaces; i++)
            {
                int swapId = r.Next() % nFaces;
                int tmp = lShuffledFIds[swapId];
                lShuffledFIds[swapId] = lShuffledFIds[i];
                lShuffledFIds[i] = tmp;
            }
            List<Vector3d> is_ = new List<Vector3d>();
            double curPos = 0;
            int curPnt = 0;
            for (int i = 0; i < lShuffledFIds.Count; i++)
            {
                int curFid = lShuffledFIds[i];
                // curPos is the running area fraction, and a face receives points until
                // ceil(curPos*nPnts) are placed. E.g. nPnts=10 with fractions 0.25, 0.5, 0.25
                // gives cumulative targets 3, 8, 10, so 3, 5 and 2 points.
                curPos += fArea[curFid] / totalArea;
                int nextPnt = (int)System.Math.Ceiling(curPos * nPnts);
                // The curPnt < nPnts check caps the output if rounding lets curPos pass 1.
                while (curPnt < nextPnt && curPnt < nPnts)
                {
                    // generate the random
                    double r0 = System.Math.Sqrt(RNRandomScalar());
                    double r1 = RNRandomScalar() ;
                    // Taking the square root of the first draw makes the weights 1-sqrt(u),
                    // sqrt(u)(1-v) and sqrt(u)v, which spread points evenly over the triangle
                    // instead of crowding them toward v0.
                    double t0 = 1 - r0;
                    double t1 = r0 * (1 - r1);

                    // insert the point
                    is_.Add(ShapePoint(mesh, curFid, t0, t1));
                    curPnt++;
                }

                if (curPnt == nPnts)
                    break;
            }
            return is_;
        }
        public List<Vector3d> GetUniformSampling(int nPnts)
        {
            if(nPnts<1)
                return new List<Vector3d>();
            // Oversampling by 20 gives the farthest-point pass enough candidates to find well
            // spaced ones.
            List<Vector3d> lSurfacePnts = CreateRandom(mesh, nPnts * 20);
            // The first seed is only a starting probe. The first pass replaces it with the
            // candidate farthest from it, then resets all distances so selection restarts from
            // that extreme point.
            bool ballSeedRandFirstFlag = true;
            List<Vector3d> ballSeeds = new List<Vector3d>();
            ballSeeds.Add(lSurfacePnts[0]);
            // Each entry pairs a candidate index with its distance to the nearest seed chosen so
            // far; MaxValue means no seed has been measured yet.
            List<Sortable> minDistMap = new List<Sortable>();
            for (int i = 0; i < lSurfacePnts.Count; i++)
            {
                minDistMap.Add(new Sortable(i, double.MaxValue));
            }

            // With nPnts of 1 the loop never runs, and the first random candidate is returned.
            while (ballSeeds.Count < nPnts)
            {
                // Only the newest seed is measured, because each entry already holds the minimum
                // over earlier seeds.
                Vector3d curSeed = ballSeeds[ballSeeds.Count - 1];

                // shrink
                for (int i = 0; i < minDistMap.Count; i++)
                {
                    int id = minDistMap[i].index;
                    Vector3d pnt = lSurfacePnts[id];
                    minDistMap[i].value = System.Math.Min(minDistMap[i].value, (curSeed - pnt).Length());
                }
                // sort
                minDistMap.Sort(new DistComparer());
                // pick
                int nextId = minDistMap[minDistMap.Count - 1].index;
                if (ballSeedRandFirstFlag)
                {
                    ballSeeds[0] = lSurfacePnts[nextId];
                    // reinitialize
                    for (int i = 0; i < minDistMap.Count; i++)
                    {
                        minDistMap[i].value = double.MaxValue;
                    }
                    ballSeedRandFirstFlag = false;
                }
                else
                    ballSeeds.Add(lSurfacePnts[nextId]);
                // Removing the picked entry keeps a chosen point from being picked again.
                minDistMap.RemoveAt(minDistMap.Count - 1);
            }
            return ballSeeds;
        }


        /// <summary>
        /// Its value field is mutable so the shrink step can lower it in place as seeds are added.
        /// </summary>
        class Sortable
        {
            public int index = -1;
            public double value = 0;
            public Sortable(int id, double d)
            {
                index = id;
                value = d;
            }
        }
        /// <summary>
        /// Orders by value ascending; equal values compare as 0, which leaves their relative order
        /// to List.Sort.
        /// </summary>
        class DistComparer : IComparer<Sortable>
        {
            public int Compare(Sortable e1, Sortable e2)
            {
                double diff = e1.value - e2.value;
                return diff > 0 ? 1 : diff < 0 ? -1 : 0;
            }
        }
    }
}
