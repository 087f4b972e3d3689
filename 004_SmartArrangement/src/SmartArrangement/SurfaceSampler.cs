/*
 * Samples points on a triangle mesh surface. CreateRandom scatters points over the faces in
 * proportion to face area. GetUniformSampling draws twenty times as many of these and keeps nPnts
 * of them, each time taking the candidate farthest from those already kept, which spreads the
 * result evenly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace SmartArrangement
{
    public class SurfaceSampler
    {
        Mesh mesh;
        Random scalar;

        public SurfaceSampler(Mesh m)
        {
            mesh = m;
            scalar = new Random();
        }

        /// <summary>
        /// Corner indices of face fId sit at FaceIndex[3*fId] to FaceIndex[3*fId+2], and each index
        /// times three is that vertex's offset in the flat VertexPos array.
        /// </summary>
        private Vector3d ShapePoint(Mesh mesh, int fId, double t0, double t1)
        {
            int countVert = fId * 3;
            Vector3d a = new Vector3d(mesh.VertexPos, mesh.FaceIndex[(countVert)] * 3);
            Vector3d b = new Vector3d(mesh.VertexPos, mesh.FaceIndex[(countVert + 1)] * 3);
            Vector3d c = new Vector3d(mesh.VertexPos, mesh.FaceIndex[(countVert + 2)] * 3);

            // The three weights t0, t1 and 1-t0-t1 always sum to 1. They are non-negative for
            // t0+t1 <= 1, so the point lies inside triangle abc. For example, t0 = 1 gives a, and
            // t1 = 1 gives b.
            return t0 * a + t1 * b + (1 - t0 - t1) * c;
        }

        private double RNRandomScalar() {
            return scalar.NextDouble();
        }

        public List<Vector3d> CreateRandom(Mesh mesh, int nPnts)
        {
            List<Vector3d> meshSamples = new List<Vector3d>();
            int countFaces = mesh.FaceCount;

            double[] areaFaces = new double[countFaces];
            double totalArea = 0.0;
            int i;
            for (i = 0; i < countFaces; i++)
            {
                areaFaces[i] = mesh.ComputeFaceArea(i);
                totalArea += areaFaces[i];
            }

            //Random permutation of faces
            List<int> perm = new List<int>();
            for (i = 0; i < countFaces; i++)
            {
                perm.Add(i);
            }
            Random random = new Random();
            int j;
            int swap;
            // Swaps each position with a random one, so the face order, and with it which faces
            // get the extra points from rounding up, varies between calls.
            for (i = 0; i < countFaces; i++)
            {
                j = random.Next() % countFaces;
                swap = perm[j];
                perm[j] = perm[i];
                perm[i] = swap;
            }

            //sample faces by their area for nPnts
            double k2;
            double accumArea = 0.0;
            int count = 0;
            double U1, U2, t0, t1;
            int ind;
            for (int k = 0; k < perm.Count;k++ )
            {
                
                ind = perm[k];
                // accumArea is the running share of the total area, so face k's points end at
                // ceil(share × nPnts). With nPnts = 10 and two faces holding 25% and 75% of the
                // area, the first gets ceil(2.5) = 3 points and the second brings the count to 10
                // by adding 7.
                accumArea += areaFaces[ind]/totalArea;
                for(k2 = Math.Ceiling(accumArea * nPnts); count < k2 && count < nPnts; ++count){
                    // Taking the square root of one uniform number spreads the points evenly over
                    // the triangle's area instead of crowding one corner; the weights become
                    // 1−√U1, √U1(1−U2) and √U1·U2.
                    U1 = Math.Sqrt(RNRandomScalar());
                    U2 = RNRandomScalar();
                    t0 = 1.0 - U1;
                    t1 = U1 * (1.0 - U2);
                    meshSamples.Add(ShapePoint(mesh, ind, t0, t1));
                }

                if (count == nPnts)
                    return meshSamples;
            }
            return meshSamples;
        }

        

        public List<Vector3d> GetUniformSampling(int nPnts)
        {
            // Returns an empty list for nPnts below 1; otherwise the result has nPnts points as
            // long as the random sampling filled its candidate list.
            if (nPnts < 1)
                return new List<Vector3d>();

            List<Vector3d> meshSamples = CreateRandom(mesh, nPnts * 20);

            bool firstIt = true;
            List<Vector3d> newSamples = new List<Vector3d>();
            // meshSamples[0] is only a seed: the first pass replaces it with the candidate
            // farthest from it, then resets all distances so the search restarts from that point.
            newSamples.Add(meshSamples[0]);
            List<Sortable> dists = new List<Sortable>();
            for (int i = 0; i < meshSamples.Count; ++i)
                dists.Add(new Sortable(i, double.MaxValue));

            while (newSamples.Count < nPnts)
            {
                Vector3d last = newSamples[newSamples.Count-1];
                // Each candidate's value is its distance to the nearest kept point, updated only
                // against the newest one because earlier ones were already counted.
                for (int i = 0; i < dists.Count; ++i)
                {
                    int ind = dists[i].index;
                    Vector3d cur = meshSamples[ind];
                    dists[i].value = Math.Min(dists[i].value, (last - cur).Length());
                }
                // The ascending sort puts the farthest candidate last, and removing it below keeps
                // it from being picked twice.
                dists.Sort(new DistComparer());
                int idx = dists[dists.Count - 1].index;
                if (firstIt)
                {
                    newSamples[0] = meshSamples[idx];
                    for (int i = 0; i < dists.Count; ++i)
                    {
                        dists[i].value = double.MaxValue;
                    }
                    firstIt = false;
                }
                else
                {
                    newSamples.Add(meshSamples[idx]);
                }

                
                dists.RemoveAt(dists.Count - 1);
            }
            return newSamples;
        }

        /// <summary>
        /// Pairs a candidate's position in meshSamples with its current distance to the kept set.
        /// </summary>
        class Sortable
        {
            public double value = 0;
            public int index = -1;

            public Sortable(int id, double d)
            {
                index = id;
                value = d;
            }
        }

        class  DistComparer : IComparer<Sortable> {        
            /// <summary>
            /// Orders by value ascending, using the sign of the difference.
            /// </summary>
            public int Compare(Sortable e1, Sortable e2) {
                double res = e1.value - e2.value;
                if (res > 0)
                    return 1;
                if (res < 0)
                    return -1;
                return 0;
            }
        }
    }
}
