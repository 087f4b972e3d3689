/*
 * Static helpers for geometry, linear algebra, combinatorics and plane fitting, plus a small
 * struct that pairs a 4×4 matrix with a TransformStyle. The geometry routines compute distances
 * from points to lines, segments and boxes, intersect lines in homogeneous coordinates, reflect
 * points and vectors across planes, build axis-aligned bounding boxes as two four-corner faces,
 * and turn pairs of directions into rotation axis and angle pairs. Homographies are solved either
 * by filling an 8-unknown linear system for the native Cholmod solver or by calling Emgu CV with
 * RANSAC. The enumeration routines fill lists the caller passes in, reusing one scratch array or
 * list and copying it only when a result is recorded. LSFittingPackage fits planes to points
 * stored as flat x,y,z triples, either by eigen-decomposition or by solving normal equations with
 * alglib.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Emgu.CV;
using Emgu.Util;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using System.Diagnostics;
using MyCholmodSolver;

namespace SmartArrangement
{
    /// <summary>
    /// Pairs a 4×4 matrix with the TransformStyle that labels it. As a struct, it is copied by
    /// value on assignment, so changing T on a copy leaves the original unchanged.
    /// </summary>
    public struct Transform
    {
        public MyGeometry.Matrix4d T;
        public TransformStyle style;

        public Transform(MyGeometry.Matrix4d t, TransformStyle s)
        {
            T = t;
            style = s;
        }
    }

    /// <summary>
    /// Holds only static members; its only state is the public static sine and cosine fields in the
    /// Data Process region.
    /// </summary>
    public sealed class HelperFunction
    {
        /// <summary>
        /// Narrows both coordinates from double to float, so very large or very precise values lose
        /// digits.
        /// </summary>
        public static PointF Vector2PointF(MyGeometry.Vector2d v)
        {
            return new PointF((float)v.x, (float)v.y);
        }

        public static MyGeometry.Vector2d PointF2Vecter2d(PointF p)
        {
            return new MyGeometry.Vector2d((double)p.X, (double)p.Y);
        }

        /// <summary>
        /// Subtracts the part of u→p that lies along the line, which leaves the perpendicular part,
        /// so the result is the distance to the infinite line through u and v.
        /// </summary>
        public static double Distance2Line(MyGeometry.Vector2d p, MyGeometry.Vector2d u, MyGeometry.Vector2d v)
        {
            MyGeometry.Vector2d axis = (v - u).Normalize();
            MyGeometry.Vector2d u2p = p - u;
            return (u2p - u2p.Dot(axis) * axis).Length();
        }

        public static double Distance2LineSegment(MyGeometry.Vector2d p, MyGeometry.Vector2d u, MyGeometry.Vector2d v)
        {
            // p counts as inside when its projection falls between u and v, meaning both endpoint
            // dot products are non-negative. For example, with u=(0,0), v=(2,0) and p=(3,1),
            // (p-v)·(u-v) is -2, so p is outside.
            bool isInside = (p - u).Dot(v - u) < 0.0 || (p - v).Dot(u - v) < 0.0 ? false : true;
            if (isInside == false)
            {
                // Outside the segment, the nearest point is an endpoint; for the example above
                // this gives min(√10, √2) = √2.
                return Math.Min((p - u).Length(), (p - v).Length());
            }

            MyGeometry.Vector2d axis = (v - u).Normalize();
            MyGeometry.Vector2d u2p = p - u;
            return (u2p - u2p.Dot(axis) * axis).Length();
        }

        /// <summary>
        /// Same inside/outside rule as the 2D overload, but r is always set, even when p is
        /// outside. For a segment of length 2 and a projection of 3, r is 1.5, so r can fall
        /// outside [0,1].
        /// </summary>
        public static double Distance2LineSegment(MyGeometry.Vector3d p, MyGeometry.Vector3d u, MyGeometry.Vector3d v, out double r)
        {
            bool isInside = (p - u).Dot(v - u) < 0.0 || (p - v).Dot(u - v) < 0.0 ? false : true;

            MyGeometry.Vector3d axis = (v - u).Normalize();
            MyGeometry.Vector3d u2p = p - u;
            double proj = u2p.Dot(axis);
            // Ratio along the segment: 0 at u and 1 at v.
            r = proj / (v - u).Length();

            if (isInside == false)
            {
                return Math.Min(u2p.Length(), (p - v).Length()); 
            }

            return (u2p - proj * axis).Length();
        }

        /// <summary>
        /// Performs no endpoint test: the returned distance is always to the infinite line, and
        /// projectionRatio is not clamped.
        /// </summary>
        public static double Distance2LineSegment(MyGeometry.Vector2d p, MyGeometry.Vector2d u, MyGeometry.Vector2d v, out double projectionRatio)
        {
            MyGeometry.Vector2d axis = (v - u).Normalize();
            MyGeometry.Vector2d u2p = p - u;
            double proj = u2p.Dot(axis);
            projectionRatio = proj / (v - u).Length();
            return (u2p - proj * axis).Length();
        }

        public static MyGeometry.Vector2d FindLinesIntersectPoint(LineSegment l1, LineSegment l2)
        {
            MyGeometry.Vector3d pa1 = new MyGeometry.Vector3d(l1.u.pos, 1);
            MyGeometry.Vector3d pa2 = new MyGeometry.Vector3d(l1.v.pos, 1);
            MyGeometry.Vector3d pb1 = new MyGeometry.Vector3d(l2.u.pos, 1);
            MyGeometry.Vector3d pb2 = new MyGeometry.Vector3d(l2.v.pos, 1);
            // In homogeneous coordinates, the cross product of two points gives the line through
            // them, and the cross product of two lines gives their meeting point. The lines are
            // treated as infinite, so the point may lie outside both segments. For parallel lines,
            // the third component is zero.
            MyGeometry.Vector3d insectpointa = (pa1.Cross(pa2)).Cross((pb1.Cross(pb2))).HomogenousNormalize();
            return insectpointa.ToVector2d();
        }

        /// <summary>
        /// Builds a 4×4 reflection across the plane through the origin with the given normal. The
        /// translation part stays identity.
        /// </summary>
        public static MyGeometry.Matrix4d ReflectionalMatrix(MyGeometry.Vector3d plane_normal)
        {
            MyGeometry.Vector3d u = plane_normal;
            MyGeometry.Vector3d v;
            // When the normal lies along z, the perpendicular built from (-u.y, u.x, 0) would be
            // zero, so the x axis is used instead. The test is an exact comparison with zero.
            if (u.x == 0 && u.y == 0)
            {
                v = new MyGeometry.Vector3d(1, 0, 0);
            }
            else
            {
                v = new MyGeometry.Vector3d(-u.y, u.x, 0).Normalize();
            }
            MyGeometry.Vector3d w = (u.Cross(v)).Normalize();
            // u, v and w are mutually perpendicular, with u as the normal. R expresses a vector in
            // this frame, and R_inv maps it back.
            MyGeometry.Matrix3d R = new MyGeometry.Matrix3d(u, v, w).Transpose();
            MyGeometry.Matrix3d R_inv = R.Inverse();
            MyGeometry.Matrix4d reflect_mat = MyGeometry.Matrix4d.IdentityMatrix();
            MyGeometry.Matrix4d R4d = new MyGeometry.Matrix4d(R);
            MyGeometry.Matrix4d R_inv4d = new MyGeometry.Matrix4d(R_inv);
            // Negating only the first coordinate, the one along the normal, mirrors the vector
            // across the plane.
            reflect_mat[0, 0] = -1;
            return R_inv4d * reflect_mat * R4d;
        }

        public static MyGeometry.Vector3d GetMirrorSymmetryPoint(MyGeometry.Vector3d pt, MyGeometry.Vector3d normal, MyGeometry.Vector3d center)
        {
            var reflect_mat = HelperFunction.ReflectionalMatrix(normal);
            // Moves the point so that center is the origin, reflects it with w=0 so that no
            // translation applies, then adds center back. This reflects across the plane through
            // center.
            return center + (reflect_mat * new MyGeometry.Vector4d(pt - center, 0)).XYZ();
        }

        public static MyGeometry.Vector3d GetMirrorSymmetryVector(MyGeometry.Vector3d vec, MyGeometry.Vector3d normal)
        {
            var reflect_mat = HelperFunction.ReflectionalMatrix(normal);
            return (reflect_mat * new MyGeometry.Vector4d(vec, 0)).XYZ();// must ignore the translation!
        }

        public static unsafe MyGeometry.Matrix3d ComputeHomographyMatrix(MyGeometry.Vector2d[] imgpts, MyGeometry.Vector2d[] refpts)
        {
            // Returns null unless both arrays have the same length and hold at least four
            // correspondences, since eight unknowns need eight equations.
            if (refpts.Length != imgpts.Length || imgpts.Length < 4)
            {
                return null;
            }

            // Each correspondence gives two rows, so the system is num_eqs×8; h33 is fixed to 1
            // and is not an unknown.
            int num_eqs = imgpts.Length * 2;
            double[] bins = new double[num_eqs];
            // pars has num_eqs+1 entries, and four points make that 9. This guarantees that index
            // 8 exists for the fixed h33.
            double[] pars = new double[num_eqs + 1];
            CholmodSolver csol_ = new CholmodSolver();
            csol_.InitializeMatrixA(num_eqs, 8);
            int i = 0, ii = 0;

            foreach (var p in imgpts)
            {
                double x = p.x;
                double y = p.y;
                double xp = refpts[i].x;
                double yp = refpts[i].y;

                // Row for x': h11·x + h12·y + h13 - h31·x·x' - h32·y·x' = x'. This is x' =
                // (h11x+h12y+h13)/(h31x+h32y+1) multiplied out.
                csol_.Add_Coef(ii, 0, x);
                csol_.Add_Coef(ii, 1, y);
                csol_.Add_Coef(ii, 2, 1);
                csol_.Add_Coef(ii, 6, -x * xp);
                csol_.Add_Coef(ii, 7, -y * xp);

                // The companion row for y' uses h21..h23 in columns 3–5 and the same denominator
                // terms in columns 6 and 7.
                int iii = ii + 1;
                csol_.Add_Coef(iii, 3, x);
                csol_.Add_Coef(iii, 4, y);
                csol_.Add_Coef(iii, 5, 1);
                csol_.Add_Coef(iii, 6, -x * yp);
                csol_.Add_Coef(iii, 7, -y * yp);
                bins[ii] = xp;
                bins[iii] = yp;
                i++;
                ii += 2;
            }

            // The solver calls must run in this order: fill the coefficients, initialize,
            // factorize, load B, solve, and finally Release, which frees the native resources.
            csol_.InitializeSolver();
            csol_.SetFinalPack(0);//0 for most complete result
            csol_.Factorize();
            // fixed pins the managed arrays so that the native solver can read bins and write pars
            // through raw pointers.
            fixed (double* binsptr = bins)
            {
                csol_.InitializeMatrixB(binsptr, bins.Length, 1);
            }
            fixed (double* parsptr = pars)
            {
                csol_.Linear_Solve(parsptr, false);
            }
            // Sets h33 = 1 so that the nine values, h11..h33, can form the 3×3 matrix.
            pars[8] = 1;

            csol_.Release();
            return new MyGeometry.Matrix3d(pars);
        }

        public static MyGeometry.Matrix3d ComputeHomographyMatrixCV(MyGeometry.Vector2d[] imgpts, MyGeometry.Vector2d[] refpts)
        {
            int num_pts = imgpts.Length;
            PointF[] srcpts = new PointF[num_pts], tarpts = new PointF[num_pts];
            for (int i = 0; i < num_pts; ++i)
            {
                srcpts[i] = new PointF((float)imgpts[i].x, (float)imgpts[i].y);
                tarpts[i] = new PointF((float)refpts[i].x, (float)refpts[i].y);
            }
            // Emgu CV estimates the homography with RANSAC and a reprojection threshold of 0.1, in
            // the same units as the input points. Coordinates are narrowed to float first.
            Matrix<double> H = CameraCalibration.FindHomography(srcpts, tarpts, HOMOGRAPHY_METHOD.RANSAC, 1e-1);
            MyGeometry.Matrix3d h = new MyGeometry.Matrix3d();
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    h[i, j] = H[i, j];
                }
            }
            return h;
        }

        /// <summary>
        /// Merges the vertices of every proxy into one list and boxes them all together.
        /// </summary>
        public static PolyProxy FindBoundingBox(List<PolyProxy> boxes)
        {
            List<MyGeometry.Vector3d> points = new List<MyGeometry.Vector3d>();
            foreach (var pol in boxes)
            {
                foreach (var p in pol.points3)
                {
                    points.Add(p.pos);
                }
            }

            return FindBoundingBox(points);
        }

        public static PolyProxy FindBoundingBox(List<MyGeometry.Vector3d> points3)
        {
            int num = points3.Count;
            // The maximum starts at the smallest double and the minimum at the largest. An empty
            // list therefore returns these inverted start values as the box corners.
            var max_p = new MyGeometry.Vector3d(double.MinValue, double.MinValue, double.MinValue);
            var min_p = new MyGeometry.Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            for (int i = 0; i < num; ++i)
            {
                MyGeometry.Vector3d p = points3[i];
                max_p = MyGeometry.Vector3d.Max(max_p, p);
                min_p = MyGeometry.Vector3d.Min(min_p, p);
            }

            // The six remaining corners combine min and max per axis. q1, q3 and q2 lie on the
            // min-z face; q4, q5 and q6 lie on the max-z face.
            var q1 = new MyGeometry.Vector3d(min_p.x, max_p.y, min_p.z);
            var q2 = new MyGeometry.Vector3d(max_p.x, min_p.y, min_p.z);
            var q3 = new MyGeometry.Vector3d(max_p.x, max_p.y, min_p.z);
            var q4 = new MyGeometry.Vector3d(min_p.x, max_p.y, max_p.z);
            var q5 = new MyGeometry.Vector3d(max_p.x, min_p.y, max_p.z);
            var q6 = new MyGeometry.Vector3d(min_p.x, min_p.y, max_p.z);

            // Both faces list their corners in the same xy order: (minx,miny), (minx,maxy),
            // (maxx,maxy), (maxx,miny). This order matches corners between the faces.
            Point3[] pts1 = new Point3[]
            {
                new Point3(min_p),
                new Point3(q1),
                new Point3(q3),
                new Point3(q2),
            };

            Point3[] pts2 = new Point3[]
            {
                new Point3(q6),
                new Point3(q4),
                new Point3(max_p),
                new Point3(q5),
            };

            Polygon new_poly = new Polygon(pts2);
            Polygon z_poly = new Polygon(pts1);
            // The min-z face is passed first and the max-z face second.
            PolyProxy ret = new PolyProxy(z_poly, new_poly);
            return ret;
        }

        /// <summary>
        /// Only the length of the passed array a is used: the counts go into a fresh array, so the
        /// caller's array is unchanged. Returns true when each of the groups 0..m-1 has at least
        /// one item.
        /// </summary>
        public static bool check(int[] v, int[] a, int n, int m)
        {
            a = new int[a.Length];
            for (int i = 0; i < n; ++i)//group
            {
                a[v[i]]++;
            }
            
            for (int i = 0; i < m; ++i)//group num
            {
                if (a[i] == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Assigns each of the n items a group label in [k, m) and records only the labelings in
        /// which every group is non-empty. Groups are labeled, so with n=3, m=2, k=0, six of the
        /// eight labelings pass, and {0,1,1} and {1,0,0} are both recorded.
        /// </summary>
        public static void dfs(int step, int k, int[] v, int[] a, int n, int m, List<List<List<int>>> groups)
        {
            if (step == n)
            {
                if (check(v, a, n, m) == true)
                {
                    List<List<int>> res = new List<List<int>>();
                    for (int i = 0; i < m; ++i)//group num
                    {
                        List<int> para = new List<int>();
                        for (int j = 0; j < n; ++j)
                        {
                            if (v[j] == i)
                            {
                                para.Add(j);
                            }
                        }
                        res.Add(para);
                    }
                    groups.Add(res);
                }
                return;
            }

            int start = k;
            // k is passed through unchanged, so every step draws its labels from the same range.
            for (int i = start; i < m; ++i)
            {
                v[step] = i;
                dfs(step + 1, k, v, a, n, m, groups);
            }
        }

        public static void output(int k, List<List<int>> v, List<List<int[]>> results)
        {
            List<int[]> res = new List<int[]>();
            for (int i = 0; i < k; i++)
            {
                int[] para = v[i].ToArray();
                res.Add(para);
            }
            results.Add(res);
        }

        /// <summary>
        /// Enumerates each partition of items 0..n-1 into exactly k non-empty, unordered groups,
        /// once each, for 1≤k≤n. Item ind either opens group ngroup or joins an existing group. For
        /// n=3 and k=2 this yields [0,2][1], [0][1,2] and [0,1][2].
        /// </summary>
        public static void lorvetix_dfs(int n, int k, int ind, int ngroup, List<List<int>> v, List<List<int[]>> results)
        {
            if (ind >= n)
            {
                output(k, v, results);
            }
            // Opening a new group must be undone after the recursive call, because the lists in v
            // are shared across the whole search.
            if (ngroup < k)
            {
                v[ngroup].Add(ind);
                lorvetix_dfs(n, k, ind + 1, ngroup + 1, v, results);
                v[ngroup].RemoveAt(v[ngroup].Count - 1);
            }
            // Joining an existing group is allowed only while the n-ind-1 items left can still
            // open the k-ngroup groups still missing. This keeps ngroup equal to k once ind
            // reaches n.
            if (ngroup + n - ind > k)
            {
                for (int i = 0; i < ngroup; i++)
                {
                    v[i].Add(ind);
                    lorvetix_dfs(n, k, ind + 1, ngroup, v, results);
                    v[i].RemoveAt(v[i].Count - 1);
                }
            }
        }

        public static void gao(int n, int k, List<List<int>> v, List<List<int[]>> results)
        {
            for (int i = 0; i < k; i++)
            {
                v.Add(new List<int>());
            }
            lorvetix_dfs(n, k, 0, 0, v, results);
        }

        /// <summary>
        /// Adds k empty lists to a fresh v and runs the partition search. The partitions are
        /// returned through results; the return value is always 0.
        /// </summary>
        public static int division(int n, int k, out List<List<int[]>> results)
        {
            List<List<int>> v = new List<List<int>>();
            results = new List<List<int[]>>();

            gao(n, k, v, results);
            return 0;
        }

        /// <summary>
        /// Mixed-radix counter: when current starts at all zeros, it records every tuple with
        /// current[t] in [0, bounds[t]), with the last index changing fastest. For bounds {2,3} it
        /// records (0,0),(0,1),(0,2),(1,0),…,(1,2). A zero bound records nothing.
        /// </summary>
        public static void perms(int[] current, int[] bounds, int n, int temp, List<int[]> _perms)
        {

            if (temp < n)
            {
                // After bounds[temp]-1, the digit resets to 0, so current is back to all zeros
                // when the call returns.
                for (int i = 0; i < bounds[temp]; )
                {
                    perms(current, bounds, n, temp + 1, _perms);
                    current[temp] = ++i;
                    if (current[temp] == bounds[temp])
                    {
                        current[temp] = 0;
                    }
                }
            }
            else
            {
                _perms.Add((int[])current.Clone());
            }
        }

        /// <summary>
        /// Records each K-element subset of 0..N-1 exactly once, stored ascending in array[0..K-1].
        /// The largest element is chosen first and counts down. For N=4 and K=2 the order is
        /// {2,3},{1,3},{0,3},{1,2},{0,2},{0,1}.
        /// </summary>
        public static void combs(int N, int K, int[] array, List<int[]> _combs)
        {
            for (int i = N; i >= K; i--)
            {
                array[K - 1] = i - 1;
                if (K > 1)
                {
                    combs(i - 1, K - 1, array, _combs);
                }
                else
                {
                    _combs.Add((int[])array.Clone());
                }
            }
        }

        /// <summary>
        /// Produces all orderings of positions k onward by swapping each candidate into position k.
        /// Swapping back afterward restores array, so every branch starts from the same state. n
        /// elements give n! clones.
        /// </summary>
        public static void permutation(int[] array, int k, List<int[]> _perms)
        {
            if (k == array.Length)
            {
                _perms.Add((int[])array.Clone());
            }
            else
            {
                for (int i = k; i < array.Length; i++)
                {
                    swap(array, i, k);
                    permutation(array, k+1, _perms);
                    swap(array, i, k);
                }
            }
            
        }

        public static void swap(int[] array, int i, int j)
        {
            int temp = array[i];
            array[i] = array[j];
            array[j] = temp;
        }

        /// <summary>
        /// Reverses the order along the second index by pairing index i with rows-i-1. The count of
        /// pairs comes from dimension 0, so this matches the second dimension for square matrices.
        /// </summary>
        public static void FlipMatrixRows(double[,] mat)
        {
            int rows = mat.GetLength(0);

            for (int i = 0; i < rows/2; i++)
            {
                SwapMatrixRows(mat, i, rows - i - 1);
            }
        }

        /// <summary>
        /// Builds the |array|×|array| submatrix whose rows and columns are both picked by array.
        /// For array {2,0}, result[0,1] is mat[2,0].
        /// </summary>
        public static double[,] GetSubMatrix(double[,] mat, int[] array)
        {
            int rows = array.Length;
            double[,] result = new double[rows, rows];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    int row = array[i];
                    int col = array[j];
                    result[i, j] = mat[row, col];
                }
            }
            return result;
        }

        /// <summary>
        /// Swaps entries k and l of the second index, which VisualizeMatrix draws as the rows of
        /// its picture.
        /// </summary>
        public static void SwapMatrixRows(double[,] mat, int k, int l)
        {
            int rows = mat.GetLength(0);
            for (int i = 0; i < rows; i++)
            {
                double temp = mat[i, k];
                mat[i, k] = mat[i, l];
                mat[i, l] = temp;
            }
        }

        /// <summary>
        /// Swaps columns k and l, then rows k and l. For a square matrix this relabels indices k
        /// and l while keeping each entry paired with the same two indices.
        /// </summary>
        public static void SwapMatrixRowCols(double[,] mat, int k, int l)
        {
            int rows = mat.GetLength(1);
            for (int i = 0; i < rows; i++)
            {
                double temp = mat[i, k];
                mat[i, k] = mat[i, l];
                mat[i, l] = temp;
            }

            for (int i = 0; i < rows; i++)
            {
                double temp = mat[k, i];
                mat[k, i] = mat[l, i];
                mat[l, i] = temp;
            }
        }

        public static double[,] MultiplyMat(double[,] mat, double[,] mat2)//row * col
        {
            int row_num = mat.GetLength(0);
            int col_num = mat.GetLength(1);
            int mat2_col_num = mat2.GetLength(1);
            if (col_num != mat2.GetLength(0))
            {
                // A dimension mismatch throws a plain Exception with no message.
                throw (new Exception());
            }
            
            double[,] target = new double[row_num, mat2_col_num];
            for (int i = 0; i < row_num; i++)
            {
                for (int j = 0; j < mat2_col_num; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < col_num; k++)
                    {
                        sum += mat[i, k] * mat2[k, j];
                    }
                    target[i, j] = sum;
                }
            }
            return target;
        }

        /// <summary>
        /// Min-max scales every entry into [0,1] using one global minimum and maximum. For example,
        /// values {2,4,6} become {0,0.5,1}.
        /// </summary>
        public static void NormalizeData(double[,] data)//maxize-minize)
        {
            double min = double.MaxValue, max = double.MinValue;
            int n = data.GetLength(0), m = data.GetLength(1);
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < m; ++j)
                {
                    double v = data[i, j];
                    if (max < v)
                        max = v;
                    if (min > v)
                        min = v;
                }
            }
            // When all values lie within 1e-5 of each other, the method logs a message and leaves
            // the data unchanged, instead of dividing by a near-zero range.
            if (Math.Abs(max-min) < 1e-5)
            {
                Program.OutputText("max == min, normalization failed", true);
                return;
            }
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < m; ++j)
                {
                    data[i, j] = (data[i, j] - min) / (max - min);
                }
            }
        }

        public static void NormalizeData(double[][] data)
        {
            double min = double.MaxValue, max = double.MinValue;
            // Every row is read up to the length of row 0.
            int n = data.GetLength(0), m = data[0].GetLength(0);
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < m; ++j)
                {
                    double v = data[i][j];
                    if (max < v)
                        max = v;
                    if (min > v)
                        min = v;
                }
            }
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < m; ++j)
                {
                    data[i][j] = (data[i][j] - min) / (max - min);
                }
            }
        }

        #region Data Process

        /// <summary>
        /// Cosines and sines of 3, 5 and 10 degrees, converted to radians. They are public, mutable
        /// static fields.
        /// </summary>
        public static double cos3 = Math.Cos(3 * Math.PI / 180);
        public static double cos5 = Math.Cos(5 * Math.PI / 180);
        public static double sin5 = Math.Sin(5 * Math.PI / 180);
        public static double sin10 = Math.Sin(10 * Math.PI / 180);
        public static double cos10 = Math.Cos(10 * Math.PI / 180);

        /// <summary>
        /// Scales the vector to unit Euclidean length in place and returns the length it had
        /// before.
        /// </summary>
        public static double NormalizeData(double[] dat)//normalize vector
        {
            double norm = 0;
            for (int i = 0; i < dat.Length; ++i)
            {
                norm += dat[i] * dat[i];
            }
            norm = Math.Sqrt(norm);
            for (int i = 0; i < dat.Length; ++i)
            {
                dat[i] = dat[i] / norm;
            }
            return norm;
        }

        /// <summary>
        /// Maps values linearly into [0,1] in place. Here min tracks the largest value and max the
        /// smallest, so diff is the range and max is the offset.
        /// </summary>
        public static void LinearizeDataTo01(double[] dat)
        {
            double min = double.MinValue, max = double.MaxValue;
            for (int i = 0; i < dat.Length; ++i)
            {
                double temp=dat[i];
                if (temp > min)
				{
                    min = temp;
				}
				if (temp < max)
				{
                    max = temp;
				}
            }
            double diff = min - max;
            // A range below 1e-6 leaves the data untouched.
            if (diff < 1e-6)
			{
                return;
			}
            for (int i = 0; i < dat.Length; ++i)
            {
                dat[i] = (dat[i] - max)/diff;
            }
        }

        /// <summary>
        /// Builds a D2 shape histogram from the distances between all N(N-1)/2 pairs of sample
        /// points. The distances are rescaled to [0,1], binned into dim equal bins, and the
        /// histogram is scaled to unit length.
        /// </summary>
        public static double[] ComputeD2Descriptor(List<MyGeometry.Vector3d> samplepoints, int dim)
        {
            int N = samplepoints.Count;
            List<double> dists = new List<double>();
            for (int i = 0; i < N - 1; i++)
            {
                MyGeometry.Vector3d p1 = samplepoints[i];
                for (int j = i + 1; j < N; j ++)
                {
                    MyGeometry.Vector3d p2 = samplepoints[j];
                    double dist = (p2 - p1).Length();
                    dists.Add(dist);
                }
            }
            double[] dat = dists.ToArray();
            HelperFunction.LinearizeDataTo01(dat);
            double interval = 1.0 / dim;
            double[] dDescriptor = new double[dim];
            foreach (double d in dat)
            {
                double cur = (double)d;
                // With dim=4, a rescaled distance of 0.6 falls in bin 2 (0.6/0.25 = 2.4). The
                // value 1.0 would index bin 4, so the clamp below places it in bin 3. Values left
                // unscaled because the range was tiny can also be clamped.
                int entry = (int)(cur / interval);
                if (entry >= dim)
                {
                    entry = dim - 1;
                }
                dDescriptor[entry] += 1.0;
            }
            NormalizeData(dDescriptor);
            return dDescriptor;
        }

        #endregion

        #region Math&Geometry Functions

        /// <summary>
        /// box_scale acts as half-extents. Each axis term works out to |v| - scale, so the result
        /// is the absolute value of the largest term. For center 0, scale (1,1,1) and point
        /// (3,0.5,0), the terms are 2, -0.5 and 0, giving 2. A component exactly at the center
        /// gives 0 for that axis, because Math.Sign(0) is 0.
        /// </summary>
        public static double Point2BoxDistance(MyGeometry.Vector3d point, MyGeometry.Vector3d box_center, MyGeometry.Vector3d box_scale)
        {
            MyGeometry.Vector3d vec = point - box_center;
            double distx = Math.Sign(vec.x) * (vec.x - Math.Sign(vec.x) * box_scale.x);
            double disty = Math.Sign(vec.y) * (vec.y - Math.Sign(vec.y) * box_scale.y);
            double distz = Math.Sign(vec.z) * (vec.z - Math.Sign(vec.z) * box_scale.z);
            return Math.Abs(Math.Max(distx, Math.Max(disty, distz)));
        }

        /// <summary>
        /// Same rule as the axis-aligned overload, but the offset is first projected onto the three
        /// axes, so with unit orthogonal axes the projections are box-local coordinates.
        /// </summary>
        public static double Point2BoxDistance(MyGeometry.Vector3d point,
            MyGeometry.Vector3d box_center, 
            MyGeometry.Vector3d box_scale,
            MyGeometry.Vector3d axis_x,
            MyGeometry.Vector3d axis_y,
            MyGeometry.Vector3d axis_z)
        {
            MyGeometry.Vector3d vec = point - box_center;
            double prjx = vec.Dot(axis_x), prjy = vec.Dot(axis_y), prjz = vec.Dot(axis_z);
            double distx = Math.Sign(prjx) * (prjx - Math.Sign(prjx) * box_scale.x);
            double disty = Math.Sign(prjy) * (prjy - Math.Sign(prjy) * box_scale.y);
            double distz = Math.Sign(prjz) * (prjz - Math.Sign(prjz) * box_scale.z);
            return Math.Abs(Math.Max(distx, Math.Max(disty, distz)));
        }

        /// <summary>
        /// The random index is drawn from [0,i]. The sample requires k &lt;= A.Length.
        /// </summary>
        public static int[] ReservoirSampling(int[] A, int k)
        {
            // Keeps the first k items, then each later item i replaces a random slot with
            // probability k/(i+1). For k=2, item 2 is kept with probability 2/3, and in the end
            // each item has chance k/n. A new Random is created on every call.
            int n = A.Length;
            int[] result = new int[k];
            for (int i = 0; i < k; ++i)
            {
                result[i] = A[i];
            }
            
            Random random = new Random();
            for (int i = k; i < n; ++i)
            {
                int j = random.Next(0, i + 1);
                if (j < k)
                {
                    result[j] = A[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the distance from p to the line through q and r: the area of the parallelogram
        /// spanned by q-p and r-p, divided by the base length |q-r|.
        /// </summary>
        public static double Dist2Line (MyGeometry.Vector3d p, MyGeometry.Vector3d q, MyGeometry.Vector3d r)
        {
            MyGeometry.Vector3d u = q - p;
            MyGeometry.Vector3d v = r - p;
            double res;
            MyGeometry.Vector3d crossProduct = u.Cross(v);
            res = crossProduct.Length();
            res /= (q - r).Length();
            return res;
        }

        /// <summary>
        /// Reflects a direction across the plane through the origin with this normal. w=0 drops the
        /// matrix translation part.
        /// </summary>
        public static MyGeometry.Vector3d ReflectionVector (MyGeometry.Vector3d u, MyGeometry.Vector3d planeNormal)
	    {
            var reflect_mat = HelperFunction.ReflectionalMatrix(planeNormal);
            return (reflect_mat * new MyGeometry.Vector4d(u, 0)).XYZ();
	    }

        /// <summary>
        /// Rotates the proxy's Axis, PrinAxis1 and PrinAxis2 by the rotation that carries the
        /// selected axis (0 for x, 1 for y, anything else for z) onto newAxis.
        /// </summary>
        public static void UpdateProxyAxis(Proxy p, MyGeometry.Vector3d newAxis, int whichAxis)
        {
            MyGeometry.Vector3d oldAxis = p.z;
            if (whichAxis == 0) oldAxis = p.x;
            else if (whichAxis == 1) oldAxis = p.y;
            double cos12 = oldAxis.Dot(newAxis);
            // Flipping newAxis into the same hemisphere as the old axis keeps the rotation angle
            // at or below 90°.
            if (cos12 < 0) { newAxis = new MyGeometry.Vector3d() - newAxis; cos12 = -cos12; }
            // A cosine above 1 would make Acos return NaN, so the method returns without any
            // change.
            if (cos12 > 1) return;
            MyGeometry.Vector3d cross = oldAxis.Cross(newAxis).Normalize();
            // Parallel axes give a zero cross product; the resulting NaN means no rotation is
            // applied.
            if (double.IsNaN(cross.x)) return;
            double theta = Math.Acos(Math.Abs(cos12));
            MyGeometry.Matrix4d newMat =
                MyGeometry.Matrix4d.RotationMatrix(cross, theta);

            // Each vector is rotated as a direction (w=0), so the matrix translation has no
            // effect.
            p.Axis = (newMat * new MyGeometry.Vector4d(p.Axis, 0)).XYZ();
            p.PrinAxis1 = (newMat * new MyGeometry.Vector4d(p.PrinAxis1, 0)).XYZ();
            p.PrinAxis2 = (newMat * new MyGeometry.Vector4d(p.PrinAxis2, 0)).XYZ();
        }

        public static void GetRotationalAxisAngle(MyGeometry.Vector3d uAxis, MyGeometry.Vector3d vAxis, out MyGeometry.Vector3d rot_axis, out double rot_angle)
        {
            MyGeometry.Vector3d rotmpa = uAxis.Normalize();
            MyGeometry.Vector3d rotmpb = vAxis.Normalize();
            rot_axis = rotmpa.Cross(rotmpb).Normalize();

            // Parallel or opposite inputs give a zero cross product. The NaN check catches this
            // and falls back to the z axis with angle 0.
            if (double.IsNaN(rot_axis.x) || double.IsNaN(rot_axis.y) || double.IsNaN(rot_axis.z))
            {
                rot_axis = new MyGeometry.Vector3d(0, 0, 1);
                rot_angle = 0;
            }
            else
            {
                double cos_theta = rotmpa.Dot(rotmpb);
                // Clamping the cosine to [-1,1] keeps rounding error from making Acos return NaN.
                if (cos_theta > 1) cos_theta = 1; if (cos_theta < -1) cos_theta = -1;
                rot_angle = Math.Acos(cos_theta);
            }
        }

        #endregion
    }


    public static class LSFittingPackage
    {
        /// <summary>
        /// points holds numpts x,y,z triples. Each row of X is [x y z 1], so X^T X is the 4×4
        /// scatter matrix of the plane equation ax+by+cz+d=0.
        /// </summary>
        public static double[] LSPlaneFitting(double[] points, int numpts)
        {
            MyGeometry.MatrixNd X = new MyGeometry.MatrixNd(numpts, 4);
            int i = 0, j = 0;
            while (i < numpts)
            {
                X[i, 0] = points[j];
                X[i, 1] = points[j + 1];
                X[i, 2] = points[j + 2];
                X[i, 3] = 1;
                i++; j += 3;
            }
            MyGeometry.MatrixNd XTran = X.Transpose();
            MyGeometry.MatrixNd XTX = XTran.Mul(X);
            double[,] XTXRaw = new double[4, 4];
            // Only the upper triangle is copied; smatrixevd is called with isupper=true, so the
            // lower triangle is not read.
            for (int m = 0; m < 4; ++m)
            {
                for (int n = m; n < 4; ++n)
                {
                    XTXRaw[m, n] = XTX[m, n];
                }
            }
            double[] eval; double[,] evec;
            // zneeded=1 asks alglib to return eigenvectors along with eigenvalues.
            alglib.smatrixevd(XTXRaw, 4, 1, true, out eval, out evec);
            // Eigenvalues come back ascending, so column 0 is the smallest, which gives the plane
            // (a,b,c,d) minimizing the algebraic residual.
            return new double[] { evec[0, 0], evec[1, 0], evec[2, 0], evec[3, 0] };
        }

        /// <summary>
        /// Fits the height field z = a·x + b·y + c by least squares through the 3×3 normal
        /// equations. For points (0,0,1), (1,0,3) and (0,1,2) it gives a=2, b=1, c=1.
        /// </summary>
        public static bool HeightPlaneFit3(int numPoints, double[] points, out double a, out double b, out double c)
        {
            double sumX = 0, sumY = 0, sumZ = 0;
            double sumX2 = 0, sumXY = 0, sumXZ = 0;
            double sumY2 = 0, sumYZ = 0;
            int i = 0, ii = 0;
            while (i < numPoints)
            {
                sumX += points[ii];
                sumY += points[ii + 1];
                sumZ += points[ii + 2];
                sumX2 += points[ii] * points[ii];
                sumXY += points[ii] * points[ii + 1];
                sumXZ += points[ii] * points[ii + 2];
                sumY2 += points[ii + 1] * points[ii + 1];
                sumYZ += points[ii + 1] * points[ii + 2];
                ++i; ii += 3;
            }

            double[,] LHS = new double[3,3] {
				{sumX2, sumXY, sumX},
				{sumXY, sumY2, sumY},
				{sumX, sumY, numPoints}
			};
            double[] RHS = new double[3] { sumXZ, sumYZ, sumZ };
            alglib.densesolverreport rep; int s_info; double[] res;
            alglib.rmatrixsolve(LHS, 3, RHS, out s_info, out rep, out res);
            // alglib reports success with info 1. A singular system, such as fewer than three
            // points or points collinear in xy, sets a, b and c to double.MaxValue and returns
            // false.
            bool found = (s_info == 1);
            if (found)
            {
                a = res[0]; b = res[1]; c = res[2];
            }
            else
            {
                a = double.MaxValue; b = double.MaxValue; c = double.MaxValue;
            }

			return found;
        }

		/// <summary>
		/// The origin is the centroid of the points.
		/// </summary>
		public static void OrthogonalPlaneFit3(int numPoints, double[] points, out MyGeometry.Vector3d normal, out MyGeometry.Vector3d origin) // fit a center-centroid planar with closed format
		{
			origin = new MyGeometry.Vector3d();
			int i = 0, ii = 0;
			while (i < numPoints)
			{
				origin += new MyGeometry.Vector3d(points, ii);
				++i; ii += 3;
			}
			// Dividing by numPoints turns the sums into averages; zero points leave invn infinite.
			double invn = (double)1 / (double)numPoints;
			origin *= invn;

			double xx = 0, xy = 0, xz = 0, yy = 0, yz = 0, zz = 0;
			for (int j = 0; j < numPoints; ++j)
			{
				MyGeometry.Vector3d vijk = new MyGeometry.Vector3d(points, j * 3) - origin;
				xx += vijk[0] * vijk[0];
				xy += vijk[0] * vijk[1];
				xz += vijk[0] * vijk[2];
				yy += vijk[1] * vijk[1];
				yz += vijk[1] * vijk[2];
				zz += vijk[2] * vijk[2];
			}
			// Scaling by 1/n gives the covariance matrix; this does not change its eigenvectors.
			xx *= invn; xy *= invn; xz *= invn; yy *= invn; yz *= invn; zz *= invn;
			MyGeometry.Matrix3d mat = new MyGeometry.Matrix3d();
			mat[0, 0] = xx; mat[0, 1] = xy; mat[0, 2] = xz;
			mat[1, 0] = xy; mat[1, 1] = yy; mat[1, 2] = yz;
			mat[2, 0] = xz; mat[2, 1] = yz; mat[2, 2] = zz;

			// The eigenvector of the smallest covariance eigenvalue is the direction of least
			// spread. That direction is the normal of the plane through the centroid that
			// minimizes the summed squared perpendicular distances.
			normal = mat.SmallestEigenVector().Normalize();
		}
    }
}
