/*
 * Fits planes to points given as flat arrays of three doubles per point. LSPlaneFitting returns
 * coefficients (a,b,c,d) of ax+by+cz+d=0 from the smallest eigenvector of AᵀA. HeightPlaneFit3
 * fits z as a linear function of x and y through normal equations. OrthogonalPlaneFit3 uses the
 * centroid and the covariance's least-spread direction. No state is shared, and each method reads
 * only the first numPoints triples.
 */
using System;
using MyGeometry;

namespace SmartArrangement
{
    public static class LSFittingPackage
    {
        public static double[] LSPlaneFitting(double[] points, int numpts)
        {
            // One row (x, y, z, 1) per point, taken three values at a time.
            MatrixNd constrains = new MatrixNd(numpts, 4);
            int ind0 = 0;
            int ind3 = 0;
            while (ind0 < numpts)
            {
                constrains[ind0, 0] = points[ind3  ];
                constrains[ind0, 1] = points[ind3 + 1];
                constrains[ind0, 2] = points[ind3 + 2];
                constrains[ind0, 3] = 1.0;
                ++ind0;
                ind3 += 3;
            }
            MatrixNd constrainsTran = constrains.Transpose();
            // AᵀA is 4×4 and symmetric; only its upper triangle is copied because smatrixevd is
            // called with isupper = true and reads just that half.
            MatrixNd left = constrainsTran.Mul( constrains);
            double[,] leftMat = new double[4, 4];
            ind0 = 0;
            while (ind0 < 4)
            {
                int ind1 = ind0;
                while (ind1 < 4)
                {
                    leftMat[ind0,ind1] = left[ind0,ind1];
                    ++ind1;
                }
                ++ind0;
            }

            double[] eigenvalues;double[,] eigenvectors;
            // zneeded = 1 returns eigenvectors as columns in ascending eigenvalue order, so column
            // 0 is the unit (a,b,c,d) minimizing Σ(ax+by+cz+d)².
            alglib.smatrixevd(leftMat, 4, 1, true, out eigenvalues, out eigenvectors);

            double[] fittingRes = new double[4];
            fittingRes[0] = eigenvectors[0, 0];
            fittingRes[1] = eigenvectors[1, 0];
            fittingRes[2] = eigenvectors[2, 0];
            fittingRes[3] = eigenvectors[3, 0];
            return fittingRes;
        }

        public static bool HeightPlaneFit3(int numPoints, double[] points, out double a, out double b,out double c)
        {
            double sumX = 0, sumY = 0, sumZ = 0, sumXX = 0, sumXY = 0, sumXZ = 0, sumYY = 0, sumYZ = 0;
            int ind = 0; int ind3 = 0;
            while (ind < numPoints)
            {
                sumX += points[ind3];
                sumY += points[ind3 + 1];
                sumZ += points[ind3 + 2];
                sumXX += points[ind3] * points[ind3];
                sumXY += points[ind3] * points[ind3 + 1];
                sumXZ += points[ind3] * points[ind3 + 2];
                sumYY += points[ind3 + 1] * points[ind3 + 1];
                sumYZ += points[ind3 + 1] * points[ind3 + 2];
                ++ind;
                ind3 += 3;
            }
            // Setting the derivatives of Σ(ax+by+c−z)² to zero gives this 3×3 system; it is
            // singular when the points' x–y positions are collinear.
            double[,] xx =new double[,]{{sumXX, sumXY, sumX }, {sumXY, sumYY, sumY }, {sumX, sumY, numPoints }};
            double[] yy = new double[] {sumXZ, sumYZ, sumZ };
            int info;
            alglib.densesolverreport rep;
            double[] solution;
            alglib.rmatrixsolve(xx, 3, yy, out info, out rep, out solution);
            // On any code other than alglib's success value 1, the outputs become double.MaxValue
            // and false is returned.
            if ( info == 1)//compute well!
            {
                a = solution[0];
                b = solution[1];
                c = solution[2];
                return true;
            }
            a = double.MaxValue;
            b = double.MaxValue;
            c = double.MaxValue;
            return false;
        }

        public static void OrthogonalPlaneFit3(int numPoints, double[] points, out Vector3d normal, out Vector3d origin)//将这些点以一定方式投影到平面，使得投影后的方差和最小
        {
            origin = new Vector3d(0,0,0);
            int ind = 0;
            int ind3 = 0;
            while (ind < numPoints)
            {
                // Vector3d(points, ind3) reads the three consecutive values starting at ind3.
                origin = origin + new Vector3d(points, ind3);
                ++ind;
                ind3 += 3;
            }
            double invNumPoints = 1.0 / (double)numPoints;
            origin = origin * invNumPoints;

            double sumXX = 0, sumXY = 0, sumXZ = 0, sumYY = 0, sumYZ = 0, sumZZ = 0;
            ind = 0;
            while (ind < numPoints)
            {
                Vector3d D = new Vector3d(points, ind * 3) - origin;
                sumXX +=D[0]*D[0];
                sumXY += D[0] * D[1];
                sumXZ += D[0] * D[2];
                sumYY += D[1] * D[1];
                sumYZ += D[1] * D[2];
                sumZZ += D[2] * D[2];
                ++ind;
            }
            // Dividing by the count gives the covariance matrix; its eigenvector for the smallest
            // eigenvalue is the direction of least spread, which is the normal of the plane
            // through the centroid returned as origin.
            sumXX = sumXX * invNumPoints;
            sumXY = sumXY * invNumPoints;
            sumXZ = sumXZ * invNumPoints;
            sumYY = sumYY * invNumPoints;
            sumYZ = sumYZ * invNumPoints;
            sumZZ = sumZZ * invNumPoints;
            Matrix3d SSE = new Matrix3d();
            SSE[0, 0] = sumXX; SSE[0, 1] = sumXY; SSE[0, 2] = sumXZ;
            SSE[1, 0] = sumXY; SSE[1, 1] = sumYY; SSE[1, 2] = sumYZ;
            SSE[2, 0] = sumXZ; SSE[2, 1] = sumYZ; SSE[2, 2] = sumZZ;
            normal = (SSE.SmallestEigenVector()).Normalize();
        }
    }
}
