/*
 * Static geometry and combinatorics helpers: point-to-line and point-to-box distances, homogeneous
 * line intersection, reflections across planes, homography fitting from point pairs, axis-aligned
 * bounding boxes, enumerators of labelled groupings, partitions, combinations and permutations,
 * small dense-matrix routines, normalization and a D2 distance histogram. Apart from a few
 * precomputed trigonometric constants the methods keep no state. The recursive enumerators work by
 * mutating a caller-supplied array or list and appending clones of it at each leaf, so several of
 * them need freshly initialized buffers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MyGeometry;
using System.Linq;

namespace SmartArrangement
{
    /// <summary>
    /// Pairs a 4×4 transform matrix with the TransformStyle that labels it.
    /// </summary>
    public struct Transform
    {
        public Matrix4d T;
        public TransformStyle style;

        public Transform(Matrix4d t, TransformStyle s)
        {
            T = t;
            style = s;
        }
    }

    public class HelperFunction
    {
        /// <summary>
        /// Cosines and sines of 3, 5 and 10 degrees, computed once; they are public static fields,
        /// so an assignment anywhere changes them for every caller.
        /// </summary>
        public static double cos3 = Math.Cos(3.0 * Math.PI / 180.0);
        public static double cos5 = Math.Cos(5.0 * Math.PI / 180.0);
        public static double sin5 = Math.Sin(5.0 * Math.PI / 180.0);
        public static double sin10 = Math.Sin(10.0 * Math.PI / 180.0);
        public static double cos10 = Math.Cos(10.0 * Math.PI / 180.0);

        #region convert
        /// <summary>
        /// Narrows both coordinates to float, so precision beyond float is rounded away.
        /// </summary>
        public static PointF  Vector2PointF(Vector2d v)
        {
            return new PointF((float)v.x, (float)v.y);
        }
        public static Vector2d PointF2Vecter2d(PointF p)
        {
            return new Vector2d(p.X, p.Y);
        }
        #endregion


        #region transforms and affine maps computation
        /// <summary>
        /// Perpendicular distance to the infinite line through u and v: the part of u→p along the
        /// unit direction is removed, and the length of what remains is returned.
        /// </summary>
        public static double Distance2Line(Vector2d p, Vector2d u, Vector2d v)
        {
            Vector2d uv = (v - u).Normalize();
            Vector2d up = p - u;
            Vector2d po = up - up.Dot(uv) * uv;
            return po.Length();
        }

        public static double Distance2LineSegment(Vector2d p, Vector2d u, Vector2d v)
        {
            // flag is true when p projects between u and v, i.e. neither endpoint angle is obtuse;
            // otherwise the nearer endpoint is the closest point. Example: u=(0,0), v=(2,0),
            // p=(3,1) gives (p−v)·(u−v)=−2<0, so the result is |p−v|=√2.
            bool flag = (p - u).Dot(v - u) >= 0.0 && (p - v).Dot(u - v) >= 0.0;
            if (!flag)
            {
                return Math.Min((p - u).Length(), (p - v).Length());
            }
            Vector2d uv = (v - u).Normalize();
            Vector2d up = p - u;
            Vector2d po = up - up.Dot(uv) * uv;//compute the projection of the point onto the line
            return po.Length();
        }

        public static double Distance2LineSegment(Vector3d p, Vector3d u, Vector3d v, out double r)
        {
            bool flag = (p - u).Dot(v - u) >= 0.0 && (p - v).Dot(u - v) >= 0.0;
            Vector3d uv = (v - u).Normalize();
            Vector3d up = p - u;
            double dot_up_uv = up.Dot(uv);
            // r is the projection parameter, 0 at u and 1 at v, below 0 or above 1 outside the
            // segment; it is set before the endpoint branch, so callers get it in both cases.
            // Example: u=(0,0,0), v=(4,0,0), p=(1,2,0) gives r=0.25 and distance 2.
            r = dot_up_uv / (v - u).Length();

            if (!flag)        
                return Math.Min(up.Length(), (p - v).Length());
            
            Vector3d po = up - dot_up_uv * uv;//compute the projection of the point onto the line
            return po.Length();
        }

        /// <summary>
        /// No endpoint clamping here: the distance is to the infinite line, while projectionRatio
        /// still reports where the foot lies, 0 at u and 1 at v.
        /// </summary>
        public static double Distance2LineSegment(Vector2d p, Vector2d u, Vector2d v, out double projectionRatio)
        {
            Vector2d uv = (v - u).Normalize();
            Vector2d up = p - u;
            double dot_up_uv = up.Dot(uv);
            projectionRatio = dot_up_uv / (v - u).Length();
            Vector2d po = up - dot_up_uv * uv;//compute the projection of the point onto the line
            return po.Length();
        }

        public static Vector2d FindLinesIntersectPoint(LineSegment l1, LineSegment l2)
        {
            Vector3d pl1_u = new Vector3d(l1.u.pos, 1);
            Vector3d pl1_v = new Vector3d(l1.v.pos, 1);
            Vector3d pl2_u = new Vector3d(l2.u.pos, 1);
            Vector3d pl2_v = new Vector3d(l2.v.pos, 1);
            // In homogeneous coordinates the cross of two points is the line through them and the
            // cross of two lines is their meeting point; dividing by the third component returns
            // to 2D. Example: the lines through (0,0),(1,0) and (1,0),(1,1) give
            // (0,1,0)×(−1,0,1)=(1,0,1), i.e. (1,0).
            Vector3d intersectP = pl1_u.Cross(pl1_v);
            intersectP = intersectP.Cross(pl2_u.Cross(pl2_v));
            Vector3d intersectPn = intersectP.HomogenousNormalize();
            return intersectPn.ToVector2d();
        }

        #endregion

        /// <summary>
        /// Builds a basis N, X, Y with X perpendicular to N in the xy-plane and Y = N×X, changes
        /// into that basis, negates the N coordinate and changes back. The result reflects across
        /// the plane through the origin perpendicular to N. Example: N=(0,0,1) maps (x,y,z) to
        /// (x,y,−z).
        /// </summary>
        public static Matrix4d ReflectionalMatrix(Vector3d plane_normal){
            Vector3d N = plane_normal;
            Vector3d X, Y, Z;
            // When N lies along z, the in-plane perpendicular (−N.y, N.x, 0) would be zero, so the
            // x-axis is used instead.
            if (N.x == 0 && N.y == 0)
                X = new Vector3d(1, 0, 0);
            else
                X = new Vector3d(-N.y, N.x, 0).Normalize();
            Y = N.Cross(X).Normalize();
            Matrix3d transform = new Matrix3d(N, X, Y).Transpose();
            Matrix3d transform_inv = transform.Inverse();

            Matrix4d transform4 = new Matrix4d(transform);
            Matrix4d transform_inv4 = new Matrix4d(transform_inv);

            Matrix4d reflectionalMatrix = Matrix4d.IdentityMatrix();
            reflectionalMatrix[0, 0] = -1;
            return transform_inv4 * reflectionalMatrix * transform4;
        }

        /// <summary>
        /// Reflects across the plane through center: the offset from center is reflected as a
        /// direction (w=0, so no translation applies) and added back.
        /// </summary>
        public static Vector3d GetMirrorSymmetryPoint(Vector3d pt, Vector3d normal, Vector3d center)
        {
            Matrix4d m = HelperFunction.ReflectionalMatrix(normal);
            return center + (m * (new Vector4d(pt - center, 0))).XYZ();
        }

        public static Vector3d GetMirrorSymmetryVector(Vector3d vec, Vector3d normal)
        {
            Matrix4d m = HelperFunction.ReflectionalMatrix(normal);
            return (m * (new Vector4d(vec, 0))).XYZ();
        }

        #region process MyGeometry.Matrix4d here
        unsafe public static Matrix3d ComputeHomographyMatrix(Vector2d[] imgpts, Vector2d[] refpts)
        {
            // Each correspondence gives two equations for the eight unknowns h0..h7, so at least
            // four pairs are needed; unequal or too-short inputs return null.
            if (refpts.Length != imgpts.Length || imgpts.Length < 4)
                return null;

            int ncols = imgpts.Length * 2;

            /* 

 |x.|   |h0 h1 h2|   |X.|
 |y.| = |h3 h4 h5| * |Y.|
 |1.|   |h6 h7 h8|   |1.|

 <X.> = <h0.x + h1.y + h2.> = (h0.x + h1.y + h2.) / (h6.x + h7.y + h8.)
 <Y.>   <h3.x + h4.y + h5.>   (h3.x + h4.y + h5.) / (h6.x + h7.y + h8.)

 from <X.> we have X. = (h0.x + h1.y + h2.) / (h6.x + h7.y + h8.)
 -->   x.h0 + y.h1 + h2. = x.X.h6 + y.X.h7 + X.h8    (*)

 from <Y.> we have Y. = (h3.x + h4.y + h5.) / (h6.x + h7.y + h8.)
 -->   x.h3 + y.h4 + h5. = x.Y.h6 + y.Y.h7 + Y.h8    (**)

 Set h8 = 1, and move all unknowns to LHS, we have

      x.h0 + y.h1 + h2. - x.X.h6 - y.X.h7 = X.    from (*)
      x.h3 + y.h4 + h5. - x.Y.h6 - y.Y.h7 = Y.    from (**)

 where h0 ~ h7 are unknowns. Given n points, we have 2n equations:

         x1.h0 + y1.h1 +      h2. - x1.X1.h6 - y1.X1.h7 = X1.
         x1.h3 + y1.h4 +      h5. - x1.Y1.h6 - y1.Y1.h7 = Y1.
         x2.h0 + y2.h1 +      h2. - x2.X2.h6 - y2.X2.h7 = X2.
         x2.h3 + y2.h4 +      h5. - x2.Y2.h6 - y2.Y2.h7 = Y2.
              :          :          :           :        :
              :          :          :           :        :
         xn.h0 + yn.h1 +      h2. - xn.Xn.h6 - yn.Xn.h7 = Xn.
         xn.h3 + yn.h4 +      h5. - xn.Yn.h6 - yn.Yn.h7 = Yn.

*/
            double[] A = new double[ncols];
            // X needs a ninth slot for the fixed h8=1 set after solving; since ncols is at least
            // 8, ncols+1 is at least 9.
            double[] X = new double[ncols+1];
            MyCholmodSolver.CholmodSolver solver = new MyCholmodSolver.CholmodSolver();
            solver.InitializeMatrixA(ncols, 8);

            int pt_index = 0;
            int row_index = 0;
            for (int pt_index1 = 0; pt_index1 < imgpts.Length; ++pt_index1)
            {
                Vector2d p = imgpts[pt_index1];
                double x = p.x, y = p.y;
                // pt_index advances in step with pt_index1, so refpts[i] is always paired with
                // imgpts[i].
                double X1 = refpts[pt_index].x;
                double Y1 = refpts[pt_index].y;
                solver.Add_Coef(row_index, 0, x);
                solver.Add_Coef(row_index, 1, y);
                solver.Add_Coef(row_index, 2, 1);
                solver.Add_Coef(row_index, 6, -x * X1);
                solver.Add_Coef(row_index, 7, -y * X1);
               
                int rrow = row_index + 1;
                solver.Add_Coef(rrow, 3, x);
                solver.Add_Coef(rrow, 4, y);
                solver.Add_Coef(rrow, 5, 1);
                solver.Add_Coef(rrow, 6, -x * Y1);
                solver.Add_Coef(rrow, 7, -y * Y1);

                A[row_index] = X1;
                A[rrow] = Y1;

                pt_index++;
                row_index += 2;
            }
            // The coefficient matrix is factorized before the right-hand side is supplied; the
            // solved h0..h7 are written into the start of X.
            solver.InitializeSolver();
            solver.SetFinalPack(0);
            solver.Factorize();

            // fixed pins each managed array so the native solver can take a raw pointer without
            // the garbage collector moving it.
            fixed (double* data = A)
            {
                solver.InitializeMatrixB(data, A.Length, 1);
            }
            fixed (double* X_p = X)
            {
                solver.Linear_Solve(X_p, false);
            }

            X[8] = 1;
            solver.Release();

            return new Matrix3d(X);
        }

        /// <summary>
        /// Estimates the same mapping with Emgu CV's FindHomography using RANSAC and a reprojection
        /// threshold of 0.1, so outlier pairs can be rejected. Coordinates are narrowed to float,
        /// and refpts must hold at least as many points as imgpts.
        /// </summary>
        public static Matrix3d ComputeHomographyMatrixCV(Vector2d[] imgpts, Vector2d[] refpts)
        {
            int numPoints = imgpts.Length;
            PointF[] p1 = new PointF[numPoints];
            PointF[] p2 = new PointF[numPoints];
            for (int i = 0; i < numPoints; ++i)
            {
                p1[i] = new PointF((float)imgpts[i].x, (float)imgpts[i].y);
                p2[i] = new PointF((float)refpts[i].x, (float)refpts[i].y);
            }
            Emgu.CV.Matrix<double> H = Emgu.CV.CameraCalibration.FindHomography(p1, p2, Emgu.CV.CvEnum.HOMOGRAPHY_METHOD.RANSAC, 0.1);
            Matrix3d homographyMatrix = new Matrix3d();
            for (int r = 0; r < 3; ++r)
            {
                for (int c = 0; c < 3; ++c)
                {
                    homographyMatrix[r, c] = H[r, c];
                }
            }
            return homographyMatrix;
        }
        #endregion



        #region computeBB
        /// <summary>
        /// Collects every corner of every proxy into one list and boxes them all together.
        /// </summary>
        public static  PolyProxy FindBoundingBox(List<PolyProxy> boxes)
        {

            List<Vector3d> points3 = new List<Vector3d>();
            foreach (PolyProxy pp in boxes)
                foreach (Point3 p in pp.points3)
                    points3.Add(p.pos);
            return FindBoundingBox(points3);
        }

        public static PolyProxy FindBoundingBox(List<Vector3d> points3)
        {
            int numpts = points3.Count;
            // Extremes start at the opposite limits so the first point sets both.
            Vector3d max_pt = new Vector3d(double.MinValue, double.MinValue, double.MinValue), min_pt = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            for (int i = 0; i < numpts; ++i)
            {
                Vector3d pt = points3[i];
                max_pt = Vector3d.Max(max_pt, pt);
                min_pt = Vector3d.Min(min_pt, pt);
            }
            Vector3d maxX = new Vector3d(min_pt.x, max_pt.y, min_pt.z); Vector3d maxZ = new Vector3d(max_pt.x, min_pt.y, min_pt.z);
            Vector3d maxXZ = new Vector3d(max_pt.x, max_pt.y, min_pt.z); Vector3d maxY = new Vector3d(min_pt.x, min_pt.y, max_pt.z);
            Vector3d maxXY = new Vector3d(max_pt.x, min_pt.y, max_pt.z); Vector3d maxYZ = new Vector3d(min_pt.x, max_pt.y, max_pt.z);

            // ptsa is the face at min z and ptsb the face at max z; each walks
            // (minX,minY)→(minX,maxY)→(maxX,maxY)→(maxX,minY), so vertex i of one face lies
            // straight above vertex i of the other.
            Point3[] ptsa = new Point3[4] { new Point3(min_pt), new Point3(maxX), new Point3(maxXZ), new Point3(maxZ) };
            Point3[] ptsb = new Point3[4] { new Point3(maxY), new Point3(maxYZ), new Point3(max_pt), new Point3(maxXY) };

            Polygon polyb = new Polygon(ptsb);
            Polygon polya = new Polygon(ptsa);
            PolyProxy box = new PolyProxy(polya, polyb);
            return box;
        }
        #endregion
        #region group and permutation

        /// <summary>
        /// return z = 1 if a satisifies the requirement
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        static public bool check(int[] a, int[] b, int n, int m)
        {
            // The incoming b is replaced by a zeroed array of the same length, so only its length
            // matters; it must be at least m and cover every label in a. The result is false if
            // any label 0..m−1 never appears.
            b = new int[b.Length];
            for (int i = 0; i < n; i++) b[a[i]]++;
            for (int i = 0; i < m; i++)
                if (b[i] == 0) return false;
            return true;
        }
        /// <summary>
        /// Tries every assignment of a label in k..m−1 to each of the n positions of a, one
        /// position per recursion step, and keeps only those in which check finds every label used;
        /// each kept one becomes m lists of indices. With k=0, n=3, m=2 it tries 8 assignments and
        /// keeps 6, dropping all-0 and all-1. A split and its label-swapped twin both appear.
        /// </summary>
        static public void dfs(int step, int k, int[] a, int[] b, int n, int m, List<List<List<int>>> groups)//don't use int[,], use List instead
        {
            if (step == n)
            {
                if (check(a, b, n, m))
                {
                    List<List<int>> group = new List<List<int>>();
                    for (int ii = 0; ii < m; ++ii)
                    {
                        List<int> kgroup = new List<int>();
                        for (int j = 0; j < n; ++j)
                        {
                            if (a[j] == ii) kgroup.Add(j);
                        }
                        group.Add(kgroup);//this arbitrarily assigns groups without considering the potential correspondnce
                    }
                    groups.Add(group);
                }
            }
            else
            {
                for (int i = k; i < m; i++)
                {
                    a[step] = i;
                    dfs(step + 1, k, a, b, n, m, groups);
                }
            }
        }

        /// <summary>
        /// Copies the first k lists into arrays so later backtracking on v cannot alter stored
        /// results.
        /// </summary>
        static public void output(int k, List<List<int>> v, List<List<int[]>> results)
        {
            List<int[]> result = new List<int[]>();
            for (int i = 0; i < k; i++)
            {
                result.Add(v[i].ToArray());
            }
            results.Add(result);
        }

        /// <summary>
        /// Puts item ind into the next unopened group or into one of the ngroup open ones, yielding
        /// each split of 0..n−1 into exactly k non-empty unordered groups once. The second branch
        /// runs only while more items remain than groups still needed, so ngroup + (n − ind) ≥ k
        /// holds and exactly k groups are open at ind = n. Each item is removed after its recursive
        /// call, which restores v for the next choice.
        /// </summary>
        static public void lorvetix_dfs(int n, int k, int ind, int ngroup, List<List<int>> v, List<List<int[]>> results)
        {
            if (ind >= n)
            {
                output(k, v, results);
            }
            if (ngroup < k)
            {
                //put it into new group
                v[ngroup].Add(ind);
                lorvetix_dfs(n, k, ind + 1, ngroup + 1, v, results);
                v[ngroup].RemoveAt(v[ngroup].Count - 1);
            }
            if (ngroup + n - ind > k)
            {
                //put it into exsiting group
                for (int i = 0; i < ngroup; ++i)
                {
                    v[i].Add(ind);
                    lorvetix_dfs(n, k, ind + 1, ngroup, v, results);
                    v[i].RemoveAt(v[i].Count - 1);
                }
            }
        }

        /// <summary>
        /// v must be empty on entry because k new lists are appended. Example: n=3, k=2 yields
        /// {0,2}{1}, {0}{1,2}, {0,1}{2}, which is S(3,2)=3.
        /// </summary>
        static public void gao(int n, int k, List<List<int>> v, List<List<int[]>> results)
        {
            //create k groups
            for (int i = 0; i < k; ++i)
                v.Add(new List<int>());
            lorvetix_dfs(n, k, 0, 0, v, results);
        }

        /// <summary>
        /// Always returns 0; the partitions come back through results.
        /// </summary>
        static public int division(int n, int k, out List<List<int[]>> results)
        {
            List<List<int>> groups = new List<List<int>>();
            results = new List<List<int[]>>();
            gao(n, k, groups, results);
            return 0;
        }


        /// <summary>
        /// Odometer enumeration: position temp cycles through 0..bArray[temp]−1, and for each value
        /// all later positions are enumerated recursively; after a full cycle it wraps to 0, so a
        /// is all zeros again on return. Expects a zeroed a of length n. Example: bArray={2,3}
        /// yields [0,0],[0,1],[0,2],[1,0],[1,1],[1,2].
        /// </summary>
        static public void perms(int[] a, int[] bArray, int n, int temp, List<int[]> _perms)
        {//a = new int[] {} original, temp = 0, bArray = new int[] {}
            if (temp < n)
            {
                for (int i = 0; i < bArray[temp]; )
                {
                    perms(a, bArray, n, temp + 1, _perms);
                    a[temp] = ++i;
                    if (a[temp] == bArray[temp])
                        a[temp] = 0;
                }
            }
            else
            {
                _perms.Add(a.Clone() as int[]);
            }
        }

        /// <summary>
        /// Chooses K distinct values from 0..N−1 into b[0..K−1] in increasing order, filling the
        /// last slot with each candidate from the largest down and recursing on the smaller range.
        /// b must have length K. Example: N=4, K=2 gives [2,3],[1,3],[0,3],[1,2],[0,2],[0,1].
        /// </summary>
        static public void combs(int N, int K, int[] b, List<int[]> _combs)
        {
            for (int i = N; i >= K; i--)
            {
                b[K - 1] = i - 1;
                if (K > 1) combs(i - 1, K - 1, b, _combs);
                else
                {
                    _combs.Add(b.Clone() as int[]);
                }
            }
        }
        /// <summary>
        /// from k to end
        /// </summary>
        /// <param name="a"> </param>
        /// <param name="k"></param>
        /// <param name="_perms"></param>
        static public void permutation(int[] a, int k, List<int[]> _perms)
        {
            if (k == a.Length)
            {
                _perms.Add(a.Clone() as int[]);
            }
            else
            {
                for (int i = k; i < a.Length; i++)
                {
                    swap(a, i, k); //only need len(a)-k permutation
                    permutation(a, k + 1, _perms);
                    swap(a, i, k);
                }
            }
        }

        /// <summary>
        /// Swap value in b[i] and b[j]
        /// </summary>
        /// <param name="b"></param>
        /// <param name="i"></param>
        /// <param name="j"></param>
        static public void swap(int[] b, int i, int j)
        {
            int tmp = b[i];
            b[i] = b[j];
            b[j] = tmp;
        }
        #endregion

        #region matrix operation
        /// <summary>
        /// Pairs index i with rows−i−1 over the first half and exchanges them through
        /// SwapMatrixRows, reversing the order; the middle index of an odd count stays put.
        /// </summary>
        public static void FlipMatrixRows(double[,] mat)
        {
            int rows = mat.GetLength(0);
            for (int i = 0; i < (rows) / 2; i++)
            {
                SwapMatrixRows(mat, i, rows - i - 1);
            }
        }

        /// <summary>
        /// array是一个需要承打印的子矩阵每行每列使用的index
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double[,] GetSubMatrix(double[,] mat, int[] array)
        {
            // Entry (i,j) is mat[array[i], array[j]], with the same index list choosing both rows
            // and columns; repeated indices repeat rows and columns.
            int n = array.Length;
            double[,] indicator = new double[n, n];
            //make a submatrix of indicator
            for (int i = 0; i < n; i++) // grap the submatrix
                for (int j = 0; j < n; j++)
                {
                    int index1 = array[i];
                    int index2 = array[j];
                    indicator[i, j] = mat[index1, index2];
                }
            return indicator;
        }
        /// <summary>
        /// 交换矩阵的两行。
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="k"></param>
        /// <param name="l"></param>
        public static void SwapMatrixRows(double[,] mat, int k, int l)
        {
            // The loop exchanges mat[i,k] with mat[i,l] for each first index i below GetLength(0),
            // swapping second-index positions k and l.
            int cols = mat.GetLength(0);
            for (int i = 0; i < cols; i++)
            {
                double tmp = mat[i, k];
                mat[i, k] = mat[i, l];
                mat[i, l] = tmp;
            }
        }

        /// <summary>
        /// Exchanges both second-index and first-index positions k and l, a symmetric permutation
        /// that keeps diagonal entries on the diagonal; both loops use GetLength(1), so the matrix
        /// is taken as square.
        /// </summary>
        public static void SwapMatrixRowCols(double[,] mat, int k, int l)
        {
            int rows = mat.GetLength(1);
            double tmp;
            for (int i = 0; i < rows; i++)
            {
                tmp = mat[i, k];
                mat[i, k] = mat[i, l];
                mat[i, l] = tmp;
            }
            for (int i = 0; i < rows; i++)
            {
                tmp = mat[k, i];
                mat[k, i] = mat[l, i];
                mat[l, i] = tmp;
            }
        }

        /// <summary>
        /// Throws when mat's column count differs from mat2's row count; an R×C by C×MC product
        /// gives R×MC.
        /// </summary>
        public static double[,] MultiplyMat(double[,] mat, double[,] mat2)
        {
            int R = mat.GetLength(0);
            int C = mat.GetLength(1);
            int MC = mat2.GetLength(1);
            if (C != mat2.GetLength(0))
                throw new Exception();
            double[,] result = new double[R, MC];
            for (int i = 0; i < R; i++)
                for (int j = 0; j < MC; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < C; k++)
                    {
                        sum += mat[i, k] * mat2[k, j];
                    }
                    result[i, j] = sum;
                }

            return result;
        }

        /// <summary>
        /// Min–max rescale into [0,1] in place: maxv starts at double.MaxValue and is lowered to
        /// the smallest entry, while minv is raised to the largest, so each entry becomes (x −
        /// min)/(max − min). Example: 2, 4, 6 become 0, 0.5, 1. A range under 1e−5 prints a message
        /// and leaves the data unchanged.
        /// </summary>
        public static void NormalizeData(double[,] data)
        {
            double maxv = double.MaxValue;
            double minv = double.MinValue;
            int row = data.GetLength(0);
            int col = data.GetLength(1);
            for (int i = 0; i < row; i++)
                for (int j = 0; j < col; j++)
                {
                    double val = data[i, j];
                    if (minv < val) minv = val;
                    if (maxv > val) maxv = val;
                }
            if (Math.Abs(minv - maxv) < 0.00001)
            {
                Program.OutputText("max == min, normalization failed", true);
                return;
            }

            for (int i = 0; i < row; i++)
                for (int j = 0; j < col; j++)
                {
                    data[i, j] = (data[i, j] - maxv) / (minv - maxv);
                }

        }

        /// <summary>
        /// Same rescale for a jagged array; the column count comes from data[0], so every row is
        /// taken to have that length.
        /// </summary>
        public static void NormalizeData(double[][] data)
        {
            double maxv = double.MaxValue;
            double minv = double.MinValue;
            int row = data.GetLength(0);
            int col = data[0].GetLength(0);
            for (int i = 0; i < row; i++)
                for (int j = 0; j < col; j++)
                {
                    double val = data[i][j];
                    if (minv < val) minv = val;
                    if (maxv > val) maxv = val;
                }
            for (int i = 0; i < row; i++)
                for (int j = 0; j < col; j++)
                {
                    data[i][j] = (data[i][j] - maxv) / (minv - maxv);
                }

        }
        #endregion
        #region Descriptor
        /// <summary>
        /// Scales dat to unit Euclidean length in place and returns its former length. Example:
        /// {3,4} becomes {0.6,0.8} and 5 is returned.
        /// </summary>
        public static double NormalizeData(double[] dat)
        {
            double len = 0;
            for (int i = 0; i < dat.Length; i++)
            {
                len += dat[i] * dat[i];
            }
            len = Math.Sqrt(len);
            for (int i = 0; i < dat.Length; i++)
            {
                dat[i] = dat[i] / len;
            }
            return len;
        }

        /// <summary>
        /// If every value lies within 1e−6 of the others, the array is left as it is instead of
        /// dividing by a near-zero range.
        /// </summary>
        public static void LinearizeDataTo01(double[] dat)
        {
            double maxv = double.MinValue;
            double minv = double.MaxValue;
            for (int i = 0; i < dat.Length; i++)
            {
                double input = dat[i];
                if (input > maxv) maxv = input;
                if (input < minv) minv = input;
            }
            double diff = maxv - minv;
            if (diff < 0.000001) return;
            for (int i = 0; i < dat.Length; i++)
            {
                dat[i] = (dat[i] - minv) / diff;
            }
        }

        /// <summary>
        /// Every one of the n(n−1)/2 pairwise distances is rescaled to [0,1], counted into dim
        /// equal bins, and the histogram is scaled to unit length, which removes dependence on
        /// overall size.
        /// </summary>
        public static double[] ComputeD2Descriptor(List<Vector3d> samplepoints, int dim)
        {
            int SIZE = samplepoints.Count;
            List<double> dists = new List<double>();
            //calculate the pairwise distance
            for (int i = 0; i < SIZE - 1; i++)
            {
                Vector3d v1 = samplepoints[i];
                for (int j = i + 1; j < SIZE; j++)
                {
                    Vector3d v2 = samplepoints[j];
                    double dist = (v2 - v1).Length();
                    dists.Add(dist);
                }
            }
            double[] dat = dists.ToArray();
            LinearizeDataTo01(dat);
            double factor = (1.0 / (double)(dim));
            double[] result = new double[dim];
            foreach (double val in dat)
            {
                // The bin is floor(val·dim); val = 1 would give dim, so it is clamped into the
                // last bin. Example: dim=10, val=0.37 lands in bin 3.
                int idx = (int)(val / factor);
                if (idx >= dim) idx = dim - 1;
                result[idx]++;
            }
            NormalizeData(result);
            return result;
        }
        #endregion

        //compute the distance from point to box, for detecting intersection, is an underestimate, but not precise
        public static double Point2BoxDistance(Vector3d point, Vector3d box_center, Vector3d box_scale)
        {
            Vector3d pt = point - box_center;
            // Each term is |d| − s along its axis, the gap past that face, negative inside, with
            // box_scale acting as half-extents; the largest gap's magnitude is returned. Example:
            // offset (3,0.5,0), scale (1,1,1) gives 2, −0.5, 0 and returns 2.
            double x = Math.Sign(pt.x) * (pt.x - Math.Sign(pt.x) * box_scale.x);
            double y = Math.Sign(pt.y) * (pt.y - Math.Sign(pt.y) * box_scale.y);
            double z = Math.Sign(pt.z) * (pt.z - Math.Sign(pt.z) * box_scale.z);
            return Math.Abs(Math.Max(x, Math.Max(y, z)));
        }

        public static double Point2BoxDistance(Vector3d point, Vector3d box_center, Vector3d box_scale, Vector3d axis_x, Vector3d axis_y, Vector3d axis_z)
        {
            // The offset is first expressed along axis_x, axis_y and axis_z, which need unit
            // length for box_scale to act as half-extents.
            Vector3d pt = point - box_center;
            double x_ = pt.Dot(axis_x);
            double y_ = pt.Dot(axis_y);
            double z_ = pt.Dot(axis_z);
            double x = Math.Sign(x_) * (x_ - Math.Sign(x_) * box_scale.x);
            double y = Math.Sign(y_) * (y_ - Math.Sign(y_) * box_scale.y);
            double z = Math.Sign(z_) * (z_ - Math.Sign(z_) * box_scale.z);
            return Math.Abs(Math.Max(x, Math.Max(y, z)));
        }

        /// <summary>
        /// Keeps the first k entries, then puts A[i] in slot j whenever a uniform j in 0..i falls
        /// below k, so each of the n entries ends up in B with probability k/n. Requires k ≤ n.
        /// </summary>
        public static int[] ReservoirSampling(int[] A, int k)
        {
            int n = A.Length;
            int[] B = new int[k];
            //fill the array with first k elements
            for (int i = 0; i < k; i++) B[i] = A[i];
            int j;
            Random rd = new Random();
            //iterate continously if more numbers are comming in
            for (int i = k; i < n; i++)
            {
                j = rd.Next(0, i + 1);
                if (j < k)
                    B[j] = A[i];
            }
            return B;
        }
        #region compute reflection vector
        /// <summary>
        /// 计算r到线(p,q)的距离，|pq x pr| / |pq|
        /// </summary>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static double Dist2Line(Vector3d p, Vector3d q, Vector3d r)
        {
            Vector3d pq = (q - p);
            Vector3d pr = r - p;
            double dist = (pq.Cross(pr)).Length();
            return dist / pq.Length();
        }
        /// <summary>
        /// Same reflection as GetMirrorSymmetryVector; w = 0, so only the linear part applies.
        /// </summary>
        public static Vector3d ReflectionVector(Vector3d u, Vector3d planeNormal)
        {
            Matrix4d mirrorMatrix = ReflectionalMatrix(planeNormal);
            return (mirrorMatrix * (new Vector4d(u, 0))).XYZ();
        }
        #endregion
        #region update axis
        /// <summary>
        /// Rotates Axis, PrinAxis1 and PrinAxis2 together by the rotation that carries the chosen
        /// axis (0: x, 1: y, otherwise z) onto newAxis; Acos of the dot product assumes unit
        /// vectors.
        /// </summary>
        static public void UpdateProxyAxis(Proxy p, Vector3d newAxis, int whichAxis)
        {
            Vector3d originalAxis = p.z;
            if (whichAxis == 0) originalAxis = p.x;
            else
                if (whichAxis == 1) originalAxis = p.y;
            double dotvalue = originalAxis.Dot(newAxis);
            // newAxis is flipped when it points away, so the rotation never exceeds 90°; an axis
            // counts as matched whichever way it points.
            if (dotvalue < 0)
            {
                newAxis = new Vector3d(0, 0, 0) - newAxis;
                dotvalue = -dotvalue;
            }
            // A dot above 1 from rounding returns early, as does a NaN rotation axis when the two
            // are parallel, since no rotation is needed then.
            if (dotvalue > 1.0) return;
            Vector3d axis = originalAxis.Cross(newAxis);
            Vector3d rot_axis = axis.Normalize();
            if (double.IsNaN(rot_axis.x)) return;
            double ang = Math.Acos(Math.Abs(dotvalue));
            Matrix4d R = Matrix4d.RotationMatrix(rot_axis, ang);
            p.Axis = (R * (new Vector4d(p.Axis, 0))).XYZ();
            p.PrinAxis1 = (R * (new Vector4d(p.PrinAxis1, 0))).XYZ();
            p.PrinAxis2 = (R * (new Vector4d(p.PrinAxis2, 0))).XYZ();
        }
        #endregion
    }
}
