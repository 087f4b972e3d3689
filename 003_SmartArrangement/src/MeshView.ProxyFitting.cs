/*
 * Splits the view's mesh into connected parts, fits a cuboid or cylinder proxy to each part, and
 * moves parts in response to edits and constraints. DeGroupComponents rebuilds parts by
 * breadth-first search over vertex adjacency. FitComponents finds principal axes and half-extents,
 * which FitCylinder and FitCuboid turn into proxies; RefitComponents feeds the stored proxy frame
 * back into them. The circle fitters alternate between picking points near a plane and
 * re-estimating the plane normal from vertex normals, then refine in 2D with a Levenberg-Marquardt
 * optimizer. Edits set handled flags and transform contacts, then DeformPropagate spreads the
 * change and clears every handled and updated flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tao.OpenGl;
using MyGeometry;
using Accord.Statistics.Analysis;
using Set = System.Collections.Generic.Set<int>;

namespace SmartArrangement
{
	public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
	{
        /// <summary>
        /// Replaces the given components with new ones built from the connected pieces of their
        /// vertices, then reindexes all components and clears the selection.
        /// </summary>
        public void DeGroupComponents(List<MeshComponent> components)
        {
            Mesh mesh = meshRecord.Mesh;
            int N = mesh.VertexCount;
            // Every vertex starts as visited, so the search below can only enter vertices freed
            // from the given components; vertices of components that are kept act as walls. For
            // example, if the kept part covers vertices 10..19 and touches vertex 3, the search
            // from 3 never crosses into 10..19.
            bool[] visited = new bool[N];
            for (int i = 0; i < N; i++) visited[i] = true;

            foreach (MeshComponent comp in components)
            {
                for (int i = 0; i < comp.vertexIndex.Length; i++) visited[comp.vertexIndex[i]] = false;
                meshComponents.Remove(comp);
            }

            double[] pos = meshRecord.Mesh.VertexPos;

            for (int i = 0; i < N; i++)
            {
                if (visited[i]) continue;
                // The seed is marked before it is queued so a neighbour reaching back to it cannot
                // queue it a second time.
                visited[i] = true;


                //Bfs
                List<int> vindices = new List<int>();
                Queue<int> que = new Queue<int>();
                que.Enqueue(i);
                while (que.Count > 0)
                {
                    int id = que.Dequeue();
                    vindices.Add(id);
                    foreach (int v in mesh.AdjVV[id])
                    {
                        int nextv = v;
                        if (!visited[nextv])
                        {
                            // Marking at enqueue time rather than at dequeue time guarantees each
                            // vertex lands in vindices exactly once.
                            visited[nextv] = true;
                            que.Enqueue(nextv);
                        }
                    }
                }

                //link related faces
                Set F = new Set();
                // Every face touching any collected vertex is gathered, including faces whose
                // other corners belong to a kept component; the set drops faces reached through
                // several of their vertices.
                foreach (int v in vindices)
                {
                    int nextv = v;
                    foreach (int f in mesh.AdjVF[nextv])
                    {
                        F.Add(f);
                    }
                }

                //create mesh component
                List<double> vposes = new List<double>();
                // Positions are packed as x, y, z triples in vindices order, so triple i belongs
                // to vertex vindices[i].
                foreach (int v in vindices)
                {
                    int nextv = v;
                    int idx = nextv * 3;
                    vposes.Add(pos[idx]);
                    vposes.Add(pos[idx + 1]);
                    vposes.Add(pos[idx + 2]);
                }

                MeshComponent newcomp = new MeshComponent(vindices.ToArray(), vposes.ToArray(), F.ToArray());
                newcomp.CreateMesh(mesh);
                newcomp.FindBoundingBox();
                meshComponents.Add(newcomp);

            }

            // Indices are reassigned over the whole list because removals and appends have shifted
            // the positions of the remaining components.
            AssignMeshComponnetIndex(meshComponents);

            foreach (MeshComponent metacomp in meshComponents)
            {
                // Group indices are reset on every component, not only on the newly created ones.
                metacomp.InitComponentGroupIndices();
            }


            // The selection is cleared because it may still hold components that were just
            // removed.
            selectedMeshComponents.Clear();
        }

        /// <summary>
        /// Gives every listed component the same name from a modal dialog; nothing changes unless
        /// the dialog returns OK, and an empty list returns before the dialog opens.
        /// </summary>
        public void TagComponents(List<MeshComponent> components)
        {
            if (components.Count < 1) return;

            ComponentSaveOptions saveOptions = new ComponentSaveOptions();

            FormInput inputform = new FormInput(saveOptions);
            if (inputform.ShowDialog() == DialogResult.OK)
            {
                foreach (MeshComponent comp in components)
                {
                    comp.name = saveOptions.ComponentName;
                }
            }
        }

        /// <summary>
        /// The flag set here is read on meta components by DeformPropagate and DeformMetaContacts
        /// to decide whether ground points are added to the transform fit.
        /// </summary>
        public void TagGroundTouching()
        {
            foreach (MeshComponent comp in selectedMeshComponents)
            {
                comp.isgroundcontact = true;
            }
        }

        /// <summary>
        /// For each component it computes principal axes and an oriented bounding box from the
        /// vertex positions, then sets a cuboid proxy built from that box. Components with fewer
        /// than three principal components are skipped and keep whatever proxy they had.
        /// </summary>
        public void FitComponents()
        {
            if (meshComponents == null) return;
            foreach (MeshComponent comp in meshComponents)
            {
                Mesh mesh = comp.mesh;
                int N = mesh.VertexCount;
                // Rows of data are vertex positions; k always equals i, so row i is vertex i.
                double[,] data = new double[N, 3];
                int k = 0;
                double cx = 0, cy = 0, cz = 0;

                for(int i=0,j=0;i<N;i++,j+=3)
                {
                    data[k, 0] = mesh.VertexPos[j];
                    data[k, 1] = mesh.VertexPos[j + 1];
                    data[k, 2] = mesh.VertexPos[j + 2];
                    cx += data[k, 0];
                    cy += data[k, 1];
                    cz += data[k, 2];
                    k++;
                }

                cx /= N;
                cy /= N;
                cz /= N;
                Vector3d center = new Vector3d(cx, cy, cz);

                // AnalysisMethod.Center subtracts the column means without dividing by the
                // standard deviations, so the components are the eigenvectors of the covariance
                // matrix in model units.
                var pca = new PrincipalComponentAnalysis(data, AnalysisMethod.Center);

                pca.Compute();

                // Degenerate input, such as collinear vertices, can yield fewer than three
                // components; the component is then left without a new proxy.
                if (pca.Components.Count < 3) continue;

                // Components come ordered by decreasing eigenvalue, so axes[0] is the direction of
                // largest spread. Each eigenvector array is read from offset 0 into a Vector3d.
                Vector3d[] axes = new Vector3d[3] { new Vector3d(pca.Components[0].Eigenvector, 0).Normalize(),
                                                        new Vector3d(pca.Components[1].Eigenvector, 0).Normalize(),
                                                        new Vector3d(pca.Components[2].Eigenvector, 0).Normalize()
                                                        };

                // Projects each vertex, relative to the mean, onto the three components, giving
                // its coordinates in the principal frame.
                double[,] proj = pca.Transform(data, 3);

                double xmax=double.MinValue, ymax=double.MinValue, zmax=double.MinValue;
                double xmin=double.MaxValue, ymin=double.MaxValue, zmin=double.MaxValue;

                for(int i=0,j=0;i<N;i++,j+=3)
                {
                    if (xmax < proj[i, 0]) xmax = proj[i, 0];
                    if (xmin > proj[i, 0]) xmin = proj[i, 0];
                    if (ymax < proj[i, 1]) ymax = proj[i, 1];
                    if (ymin > proj[i, 1]) ymin = proj[i, 1];
                    if (zmax < proj[i, 2]) zmax = proj[i, 2];
                    if (zmin > proj[i, 2]) zmin = proj[i, 2];                    
                }

                // Offset is the middle of the projected range and scale the half-width. Example:
                // projections along axis 0 ranging from -1 to 3 give offset 1 and half-extent 2,
                // so the box spans ±2 around a point 1 unit along axes[0] from the mean.
                double xoffset = (xmax + xmin) / 2.0;
                double xscale = (xmax - xmin) / 2.0;
                double yoffset = (ymax + ymin) / 2.0;
                double yscale = (ymax - ymin) / 2.0;
                double zoffset = (zmax + zmin) / 2.0;
                double zscale = (zmax - zmin) / 2.0;

                // Moves the center from the vertex mean to the middle of the box, since the mean
                // is generally off-center for uneven parts.
                center = center + xoffset * axes[0] + yoffset * axes[1] + zoffset * axes[2];
              
                Vector3d scale = new Vector3d(xscale, yscale, zscale);

                // Both fits read mesh.vol; the first call fills it from the convex hull, so the
                // second reuses that value.
                PolyProxy cylinder = FitCylinder(mesh, center, scale, axes);
                PolyProxy cuboid = FitCuboid(mesh, center, scale, axes);

                comp.proxy = cuboid;
                // Back-reference from the proxy to its component.
                comp.proxy.meshComponent = comp;
            }
            proxyFitted = true;
            ShowComponentProxy = true;
        }

        /// <summary>
        /// Refits the selected components with the requested proxy type, reusing each old proxy's
        /// frame and half-extents instead of repeating the PCA. Every selected component must
        /// already have a proxy; those already of the requested type are skipped.
        /// </summary>
        public void RefitComponents(ProxyType type)
        {
            if (selectedMeshComponents.Count < 1) return;

            foreach (MeshComponent comp in selectedMeshComponents)
            {
                PolyProxy oldproxy = comp.proxy;
                if (oldproxy.type == type) continue;
                Vector3d center = oldproxy.center.pos;
                Vector3d scale = oldproxy.scale;
                CoordinateFrame frame = oldproxy.frame;
                // A fresh array is built because FitCuboid may replace axes[2] in it; frame keeps
                // its own vectors.
                Vector3d[] axes = new Vector3d[3] { frame.x, frame.y, frame.z };
                switch (type)
                {
                    case ProxyType.CYLINDER:
                        comp.proxy = FitCylinder(comp.mesh, center, scale, axes);
                        break;
                    case ProxyType.CUBOID:
                        comp.proxy = FitCuboid(comp.mesh, center, scale, axes);
                        break;
                    case ProxyType.GC:
                        // FitGeneralizedCylinder always returns null, so choosing GC keeps the
                        // component's previous proxy.
                        comp.proxy = FitGeneralizedCylinder(comp.mesh) ?? oldproxy;
                        break;
                }
            }
            Refresh();
        }

        /// <summary>
        /// Tries each principal axis as the cylinder axis, with radius equal to the larger of the
        /// other two half-extents, and keeps the axis with the lowest cost 1 - volume/cylinder
        /// volume. Example: half-extents (1,1,3) and volume 18: axis 2 gives π·1·3·2 ≈ 18.85 and
        /// cost ≈ 0.045, while axis 0 gives π·9·1·2 ≈ 56.5 and cost ≈ 0.68, so axis 2 wins.
        /// </summary>
        public PolyProxy FitCylinder(Mesh mesh, Vector3d center, Vector3d scale, Vector3d[] axes)
        {
            // The volume is cached on the mesh and taken from its convex hull only while it is
            // still zero, so a hull of zero volume is recomputed on each call.
            if (mesh.vol == 0)
            {
                ConvexHull chull = new ConvexHull(mesh);
                mesh.vol = chull.Volume;
            }

            int index = 0;
            // The large starting cost ensures the first axis is always accepted, since any cost
            // with a non-negative volume is at most 1.
            double cost = 100000000;
            double ra = 0, ca = 0;
            for (int i = 0; i < 3; i++)
            {
                int id1 = (i + 1) % 3;
                int id2 = (i + 2) % 3;
                double a = Math.Max(scale[id1], scale[id2]);
                // scale holds half-extents, so the cylinder height along axis i is 2·scale[i].
                double vcyl = a * a * Math.PI * scale[i]*2;
                double s = 1 - mesh.vol / vcyl;
                if (cost > s)
                {
                    cost = s;
                    index = i;
                    ra = a;
                    ca = scale[i];
                }
            }

            
            // The code treats the template's axis as +Z: it scales x and y by the radius and z by
            // the half-height, then rotates Z onto the chosen axis.
            PolyProxy cylinder = PolyProxy.CreateCylinder(16);
            Matrix4d tmat = Matrix4d.TranslationMatrix(center);
            Matrix4d smat = Matrix4d.ScalingMatrix(ra, ra, ca);

            Matrix4d rmat = Matrix4d.IdentityMatrix();
            Vector3d Y = new Vector3d(0, 0, 1);
            // When the chosen axis is parallel to Z the cross product is zero and its
            // normalization is expected to give NaN; the check then keeps the identity rotation.
            Vector3d axis = Y.Cross(axes[index]).Normalize();
            if (!double.IsNaN(axis.x))
            {
                double angle = Math.Acos(Y.Dot(axes[index]));
                rmat = Matrix4d.RotationMatrix(axis, angle);
            }
            // Applied to column vectors, the product scales first, then rotates, then translates
            // to the center.
            cylinder.Transform(tmat * rmat * smat);
            cylinder.Update3DPos();
            cylinder.frame = new CoordinateFrame(center, axes[0], axes[1], axes[2]);
            // The frame and scale stored are the full PCA values rather than the cylinder's, so
            // RefitComponents can rebuild either proxy type from them; the cylinder's own
            // dimensions go in the cylindical fields.
            cylinder.scale = scale;
            cylinder.fittingcost = cost;
            cylinder.type = ProxyType.CYLINDER;
            cylinder.cylindicalAxis = axes[index];
            cylinder.cylindicalRadius = ra;
            cylinder.cylindicalScale = new Vector3d(ra, ra, ca);
            return cylinder;
        }

        /// <summary>
        /// Fits a box with the given half-extents and axes; cost is 1 - volume/box volume. Example:
        /// half-extents (1,2,3) give box volume 48, and a hull volume of 24 gives cost 0.5.
        /// </summary>
        public PolyProxy FitCuboid(Mesh mesh, Vector3d center, Vector3d scale, Vector3d[] axes)
        {
            if (mesh.vol == 0)
            {
                ConvexHull chull = new ConvexHull(mesh);
                mesh.vol = chull.Volume;
            }

            double cubevol = scale.x * scale.y * scale.z * 8;
            double cost = 1 - mesh.vol / cubevol;

            // Makes the frame right-handed so the rotation below has no mirror. Example:
            // X=(1,0,0), Y=(0,1,0), Z=(0,0,-1) gives a dot product of -1, so Z becomes (0,0,1).
            // The change is made in the caller's array.
            if (axes[2].Dot(axes[0].Cross(axes[1])) < 0)
            {
                axes[2] = (-axes[2]).Normalize();
            }

            PolyProxy cuboid = PolyProxy.CreateCuboid(center, scale);

            Matrix3d rot = new Matrix3d(axes[0], axes[1], axes[2]);
            Matrix4d matrix = new Matrix4d(rot);
            // The corner element is set explicitly so the homogeneous coordinate stays 1 after the
            // transform.
            matrix[3, 3] = 1;

            // The rotation is applied with the center passed as the pivot.
            cuboid.Transform(matrix, center);
            cuboid.Update3DPos();
            cuboid.frame = new CoordinateFrame(center, axes[0], axes[1], axes[2]);
            cuboid.scale = scale;
            cuboid.fittingcost = cost;
            cuboid.type = ProxyType.CUBOID;
            return cuboid;
        }

        /// <summary>
        /// Fits a 3D circle to points with normals. The initial axis is the eigenvector of the
        /// summed normal outer products with the smallest eigenvalue, which is the direction most
        /// perpendicular to all normals, as on a ring whose normals lie in its plane. Four rounds
        /// then keep points near the plane through the centroid and recompute the axis from their
        /// normals; the kept points are projected to 2D for a mean-based first guess that is
        /// refined by least squares. Returns null when no round keeps more than three points.
        /// </summary>
        public Circle3D GetBestFit3DCircle(List<Vector3d> pos, List<Vector3d> nor)
        {
            int N = pos.Count;
            Vector3d center = new Vector3d();
            for (int i = 0; i < N; i++)
            {
                center = center + pos[i];
            }
            center /= N;

            Matrix3d m = new Matrix3d();
            for (int i = 0; i < N; i++)
            {
                m = m + nor[i].OuterCross(nor[i]);
            }
            Vector3d s = m.SmallestEigenVector();
            Vector3d axis = s.Normalize();

            List<Vector3d> bestpoints = null;
            for (int k = 0; k < 4; k++)
            {
                m = new Matrix3d();
                List<Vector3d> currpoints = new List<Vector3d>();
                for (int i = 0; i < N; i++)
                {
                    // 0.02 is an absolute distance in model units. The plane always passes through
                    // the original centroid, because center is not updated inside the loop; only
                    // its normal changes.
                    double d = Math.Abs((pos[i] - center).Dot(axis));
                    if (d < 0.02)
                    {
                        m = m + nor[i].OuterCross(nor[i]);
                        currpoints.Add(pos[i]);
                    }
                }
                // A round keeping three points or fewer leaves the previous axis and point set
                // untouched.
                if (currpoints.Count > 3)
                {
                    s = m.SmallestEigenVector();
                    axis = s.Normalize();
                    bestpoints = currpoints;
                }
            }

            if (bestpoints != null)
            {
                List<double> x = new List<double>();
                foreach (Vector3d v in bestpoints)
                {
                    x.AddRange(v.ToArray());
                }

                Vector3d r;
                // The points go in as one flat x, y, z array; the second output, r, is used below
                // as the origin of the 2D frame.
                LSFittingPackage.OrthogonalPlaneFit3(bestpoints.Count, x.ToArray(), out center, out r);

                center = r;

                axis = axis.Normalize();
                // Y is perpendicular to the axis within the XY plane, and X = Y × axis completes
                // the frame. When the axis is along Z the first formula gives a zero vector, so Y
                // falls back to (0,1,0); for axis (0,0,1) that yields X = (1,0,0).
                Vector3d Y = new Vector3d(axis.y, -axis.x, 0).Normalize();
                if (axis.x == 0 && axis.y == 0) Y = new Vector3d(0, 1, 0);
                Vector3d X = Y.Cross(axis).Normalize();

                // The code keeps the first two coordinates of m2·(v - center) as the point's
                // position in the circle plane and drops the third.
                Matrix3d m2 = new Matrix3d(X, Y, axis);
                List<double> v2d = new List<double>();
                foreach (Vector3d v3 in bestpoints)
                {
                    Vector3d v4 = v3;
                    Vector3d v = m2 * (v4 - center);
                    v2d.Add(v.x);
                    v2d.Add(v.y);
                }

                Vector2d meancenter2d = new Vector2d();
                double radius = 0;

                // The first guess is the 2D mean as center and the mean distance to it as radius.
                // Example: (1,0), (0,1), (-1,0), (0,-1) give center (0,0) and radius 1.
                for (int i = 0, j = 0; i < v2d.Count / 2; i++, j += 2)
                {
                    meancenter2d.x += v2d[j];
                    meancenter2d.y += v2d[j + 1];
                }

                meancenter2d.x /= (v2d.Count / 2);
                meancenter2d.y /= (v2d.Count / 2);

                for (int i = 0, j = 0; i < v2d.Count / 2; i++, j += 2)
                {
                    Vector2d v = new Vector2d(v2d[j], v2d[j + 1]);
                    double d = (v - meancenter2d).Length();
                    radius += d;
                }

                radius /= (v2d.Count / 2);

                // The 2D center is lifted with z = 0, so it lies on the plane, and mapped back
                // through the inverse frame plus the origin.
                Vector3d newcenter3d = m2.Inverse() * new Vector3d(meancenter2d.x, meancenter2d.y, 0) + center;

                Circle3D cir = new Circle3D(newcenter3d, axis, radius);

                // prevFitCircle keeps the unrefined mean-based circle; the refined one is returned
                // below.
                prevFitCircle = cir;

                CircleLMOptimizer opt = new CircleLMOptimizer();
                // The optimizer starts from [cx, cy, r] and receives the 2D points as a flat x, y
                // list; its result is read back in the same order.
                opt.Init(new double[] { meancenter2d.x, meancenter2d.y, radius }, v2d.ToArray());

                double[] c = opt.LMOptimize();
                meancenter2d = new Vector2d(c[0], c[1]);
                radius = c[2];

                // samplepoints is set to the points kept in the last successful round.
                samplepoints = bestpoints;

                Vector3d center2 = m2.Inverse() * new Vector3d(meancenter2d.x, meancenter2d.y, 0) + center;

                Circle3D cir2 = new Circle3D(center2, axis, radius);

                return cir2;
            }
            else return null;
        }

        /// <summary>
        /// Collects the vertices of the selected components whose screen projection lies inside the
        /// current drag rectangle, then fits a 3D circle to them with their normals.
        /// </summary>
        public void Fit3DCircle2SelectedPoints()
        {
            if (selectedMeshComponents.Count < 1) return;

            Vector2d minVec = Vector2d.Min(mouseDownPosition, currMousePosition);
            // After subtracting minVec, maxVec holds the rectangle's width and height rather than
            // its far corner.
            Vector2d maxVec = Vector2d.Max(mouseDownPosition, currMousePosition) - minVec;
            Rectangle rect = new Rectangle((int)minVec.x, (int)minVec.y, (int)maxVec.x, (int)maxVec.y);

            Rectangle windowrect = new Rectangle(0,0, Width, Height);

            ObtainGLProjector();

            OpenGLProjector projector = glProjector;

            List<Vector3d> pos = new List<Vector3d>();
            List<Vector3d> nor = new List<Vector3d>();

            bool check_d_tol = true;
            double d_tol = depthTolerance;

            foreach (MeshComponent mcomp in selectedMeshComponents)
            {
                for (int i = 0; i < mcomp.mesh.VertexCount; i++)
                {
                    Vector3d up = new Vector3d(mcomp.mesh.VertexPos,i*3);
                    Vector3d p = projector.Project(up);
                    // Projections outside the window are skipped before the rectangle and depth
                    // tests.
                    if(windowrect.Contains((int)p.x,(int)p.y))
                    {
                        bool flag = rect.Contains((int)p.x, (int)p.y);
                        // Because check_d_tol is set to true, the || short-circuits, GetDepthValue
                        // is not called, and every vertex inside the rectangle is kept whatever
                        // its depth.
                        flag = flag && (check_d_tol || projector.GetDepthValue((int)p.x, (int)p.y) - p.z >= d_tol);
                        if (flag)
                        {
                            pos.Add(up);
                            nor.Add(new Vector3d(mcomp.mesh.VertexNormal, i * 3));
                        }
                        
                    }
                }
            }

            // currFitCircle is null when no round of the fit keeps more than three points.
            currFitCircle = GetBestFit3DCircle(pos, nor);
        }

        /// <summary>
        /// For each vertex it slices the mesh with a plane through that vertex and fits a circle to
        /// the vertices near the slice, using the same four-round refinement as GetBestFit3DCircle.
        /// The circles go to tmp_circles. Each vertex tests all others in each round, so the work
        /// grows as 4·N².
        /// </summary>
        public PolyProxy FitGeneralizedCylinder(Mesh mesh)
        {
            double[] pos = mesh.VertexPos;
            double[] nor = mesh.VertexNormal;
            int N = mesh.VertexCount;

            List<Circle3D> circles = new List<Circle3D>();

            //fit circle on slicing planes
            for (int j = 0; j < N; j++)
            {
                Vector3d center = new Vector3d(pos,j*3);
                Vector3d normal = new Vector3d(nor,j*3);

                // The starting slicing direction is the vertex normal rotated a quarter turn in
                // the XY plane and left unnormalized; example: normal (1,0,0) gives (0,-1,0). For
                // a normal along Z it is the zero vector, so every point passes the first distance
                // test.
                Vector3d X = new Vector3d(normal.y, -normal.x, 0);

                List<Vector3d> pts = null;

                for (int k = 0; k < 4; k++)
                {
                    Matrix3d m = new Matrix3d();
                    List<Vector3d> currpts = new List<Vector3d>();
                    for (int i = 0; i < N; i++)
                    {
                        // The seed vertex is left out of its own slice.
                        if (i == j) continue;
                        Vector3d v = new Vector3d(pos,i*3);
                        double d = Math.Abs((v - center).Dot(X));
                        if (d < 0.02)
                        {
                            Vector3d n = new Vector3d(nor, i*3);
                            m = m + n.OuterCross(n);
                            currpts.Add(v);
                        }
                    }
                    if (currpts.Count > 3)
                    {
                        Vector3d s = m.SmallestEigenVector();
                        X = s.Normalize();
                        pts = currpts;
                    }
                }

                if (pts != null)
                {
                    Vector3d Y = new Vector3d(X.y, -X.x, 0).Normalize();
                    // Same fallback as in GetBestFit3DCircle: a slicing direction along Z gives a
                    // zero vector, which is replaced by (0,1,0).
                    if (X.x == 0 && X.y == 0) Y = new Vector3d(0, 1, 0);
                    Vector3d Z = Y.Cross(X);

                    // The slicing direction X is put last, so the first two coordinates lie in the
                    // slice plane. The origin is the seed vertex, not a plane fit.
                    Matrix3d m2 = new Matrix3d(Z, Y, X);
                    List<double> v2d = new List<double>();
                    foreach (Vector3d v3 in pts)
                    {
                        Vector3d v = m2 * (v3 - center);
                        v2d.Add(v.x);
                        v2d.Add(v.y);
                    }


                    Vector2d meancenter2d = new Vector2d();
                    double radius = 0;

                    for (int i = 0, ii = 0; i < v2d.Count / 2; i++, ii += 2)
                    {
                        meancenter2d.x += v2d[ii];
                        meancenter2d.y += v2d[ii + 1];
                    }

                    meancenter2d.x /= (v2d.Count / 2);
                    meancenter2d.y /= (v2d.Count / 2);

                    for (int i = 0, ii = 0; i < v2d.Count / 2; i++, ii += 2)
                    {
                        Vector2d v = new Vector2d(v2d[ii], v2d[ii + 1]);
                        double d = (v - meancenter2d).Length();
                        radius += d;
                    }

                    radius /= (v2d.Count / 2);

                    // The mean-based center and radius seed the optimizer; its refined values
                    // replace them.
                    CircleLMOptimizer cop = new CircleLMOptimizer();
                    cop.Init(new double[] { meancenter2d.x, meancenter2d.y, radius }, v2d.ToArray());

                    double[] c = cop.LMOptimize();
                    meancenter2d.x = c[0];
                    meancenter2d.y = c[1];
                    radius = c[2];

                    Vector3d center2 = m2.Inverse() * new Vector3d(meancenter2d.x, meancenter2d.y, 0) + center;

                    Circle3D cir2 = new Circle3D(center2, X, radius);

                    circles.Add(cir2);
                }
            }
            // tmp_circles is replaced, not appended to, on each call.
            tmp_circles = circles;
            return null;
        }

        public void ComputeContacts()
        {
            // Does nothing when no graph is loaded.
            if (currgraph != null) currgraph.ComputeContacts();
        }

        /// <summary>
        /// Moves each selected component vertically by |y|·ratio·2, where y is the bounding box's
        /// stored old center height, since y·Sign(y) is its absolute value. Example: y = -0.5 and
        /// ratio 0.1 give an upward shift of 0.1. The offset therefore depends on the stored old
        /// position, not the current one.
        /// </summary>
        public void ChangeComponentHeight(double ratio)
        {
            if (selectedMeshComponents.Count < 1) return;

            foreach (MeshComponent mcomp in selectedMeshComponents)
            {
                double yorg = mcomp.boundingBox.center.oldpos.y;
                double yoffset = yorg * Math.Sign(yorg) * ratio*2;
                Matrix4d trans = Matrix4d.TranslationMatrix(new Vector3d(0, yoffset, 0));
                mcomp.TransFromOld(trans);
                if (mcomp.contacts != null)
                {
                    foreach (Contact contact in mcomp.contacts) contact.Transform(trans);
                }
                // handled marks the edited component as a source, so DeformPropagate does not move
                // it again.
                mcomp.handled = true;
            }
            DeformPropagate();
        }

        /// <summary>
        /// Scales each selected component along world X by ratio, applying the same matrix to the
        /// mesh, proxy, bounding box and contacts. The scaling is about the world origin, so with
        /// ratio 2 a point at x = 1 moves to x = 2 and parts away from x = 0 also shift.
        /// </summary>
        public void ChangeComponentWidth(double ratio, Vector3d center)
        {
            if (selectedMeshComponents.Count < 1) return;
            foreach (MeshComponent mcomp in selectedMeshComponents)
            {
                Matrix4d trans = Matrix4d.ScalingMatrix(ratio, 1, 1);
                mcomp.mesh.TransformFromOld(trans);
                mcomp.proxy.TransFromOld(trans);
                mcomp.boundingBox.TransFromOld(trans);
                // contacts is null-checked here, as in the height change.
                if (mcomp.contacts != null) foreach (Contact contact in mcomp.contacts) contact.Transform(trans);
                mcomp.handled = true;
            }
            DeformPropagate();
        }

        /// <summary>
        /// Applies the constraints in list order, running propagation and UpdateCurrentEdit after
        /// each one, so later constraints act on the results of earlier ones. Ground constraints
        /// cause no change.
        /// </summary>
        public void DeformObjectWithConstraints(List<ErgonomicConstraint> constraints)
        {

            MeshComponent mc1;
            

            foreach (ErgonomicConstraint c in constraints)
            {
                switch (c.type)
                {
                    case ErgonomicConstraintType.Height:
                        mc1 = c.mc1;
                        double yorg = mc1.proxy.center.oldpos.y;
                        // Sets the proxy center's old height to the target. Example: old y 0.4 and
                        // target 0.5 give a translation of +0.1.
                        double yoffset = c.value - yorg;
                        Matrix4d trans = Matrix4d.TranslationMatrix(new Vector3d(0, yoffset, 0));
                        mc1.TransFromOld(trans);
                        if (mc1.contacts != null)
                        {
                            foreach (Contact contact in mc1.contacts) contact.Transform(trans);
                        }
                        mc1.handled = true;
                        DeformPropagate();
                        UpdateCurrentEdit();
                        break;
                    case ErgonomicConstraintType.Width:
                        mc1 = c.mc1;
                        // The returned index selects the entry of the proxy's half-extents that is
                        // rescaled, so it must lie in 0..2.
                        c.refidnex = findBoxAlignedAxis(mc1.proxy, new Vector3d(1, 0, 0));
                        double[] ratios = new double[3] {1,1,1};
                        double[] scales = mc1.proxy.scale.ToArray();
                        // The ratio maps the current half-extent to the constraint value. Example:
                        // half-extent 0.3 and value 0.6 give a ratio of 2 on that axis only.
                        ratios[c.refidnex] = c.value / scales[c.refidnex];
                        Matrix4d trans2 = Matrix4d.ScalingMatrix(ratios[0], ratios[1], ratios[2]);
                        Matrix4d tmat = new Matrix4d(mc1.proxy.frame.XYZFrame);
                        tmat[3, 3] = 1;
                        // Conjugating by the proxy frame makes the scaling act along the proxy's
                        // own axes instead of the world axes; the pivot stays at the world origin.
                        Matrix4d tmat2 = tmat * trans2 * tmat.Inverse();

                        mc1.mesh.TransformFromOld(tmat2);
                        mc1.proxy.TransFromOld(tmat2);
                        mc1.boundingBox.TransFromOld(tmat2);
                        if (mc1.contacts != null) foreach (Contact contact in mc1.contacts) contact.Transform(tmat2);
                        mc1.handled = true;
                        DeformPropagate();
                        UpdateCurrentEdit();
                        break;
                    case ErgonomicConstraintType.Angle:
                        MeshComponent c1 = c.mc1;
                        MeshComponent c2 = c.mc2;

                        Vector3d n1 = c.plg1.normal;
                        Vector3d n2 = c.plg2.normal;
                        // The rotation axis is perpendicular to both polygon normals.
                        Vector3d axis = n1.Cross(n2).Normalize();
                        double costheta = n1.Dot(n2);
                        // The cosine is clamped to [-1, 1] because rounding can push the dot
                        // product of unit normals slightly outside the domain of Acos.
                        if (costheta < -1) costheta = -1;
                        if (costheta > 1) costheta = 1;
                        double theta = Math.Acos(costheta);
                        
                        // Rotates by the difference between the target and current angle. Example:
                        // a target of π/2 with normals 60° apart rotates by 30°.
                        double rangle = c.value - theta;

                        Matrix4d tmat3 = Matrix4d.RotationMatrix(axis, rangle);

                        c1.mesh.TransformFromOld(tmat3);
                        c1.proxy.TransFromOld(tmat3);
                        c1.boundingBox.TransFromOld(tmat3);

                        if (c1.contacts != null) foreach (Contact contact in c1.contacts) contact.Transform(tmat3);
                        c1.handled = true;
                        // c2 is marked handled so it stays fixed; its contacts are flagged updated
                        // so propagation counts them as moved.
                        c2.handled = true;
                        if (c2.contacts != null) foreach (Contact contact in c2.contacts) contact.updated = true;

                        DeformPropagate();
                        UpdateCurrentEdit();

                        break;
                    case ErgonomicConstraintType.Ground:
                        break;
                }
            }
        }

        /// <summary>
        /// Spreads an edit through the meta components. Each outer pass picks the unhandled meta
        /// whose kids have the most updated contacts; ground-touching metas first get
        /// DeformMetaContacts; then its kids are deformed one at a time, each time picking the kid
        /// with the most updated contacts, together with any symmetric partner. All handled and
        /// updated flags are cleared at the end, ready for the next edit.
        /// </summary>
        public void DeformPropagate()
        {
            if (meshComponents == null || metaComponents == null) return;

            while (true)
            {
                int maxcnt = int.MinValue;
                MeshComponent maxcmp = null;

                foreach (MeshComponent meta in metaComponents)
                {
                    MeshComponent metacmp = meta;
                    if (metacmp.handled) continue;

                    int currcout = 0;
                    foreach (MeshComponent comp in metacmp.kids)
                    {
                        // Kids already handled or without contacts add nothing to their meta's
                        // count.
                        if (comp.handled || comp.contacts == null) continue;
                        int currcout2 = 0;

                        foreach (Contact contact in comp.contacts)
                        {
                            Contact c = contact;
                            if (c.updated)
                            {
                                currcout2++;
                            }
                        }
                        currcout += currcout2;
                    }
                    if (currcout > maxcnt)
                    {
                        maxcnt = currcout;
                        maxcmp = metacmp;
                    }
                }


                if (maxcmp != null)
                {
                    if (maxcmp.isgroundcontact)
                    {
                        DeformMetaContacts(maxcmp);
                    }

                    while (true)
                    {
                        int maxcnt2 = int.MinValue;
                        MeshComponent maxcmp2 = null;

                        foreach (MeshComponent comp2 in maxcmp.kids)
                        {
                            MeshComponent metacmp = comp2;
                            // Kids without contacts are never picked, so this loop never deforms
                            // them.
                            if (metacmp.handled || metacmp.contacts == null) continue;
                            int currcout = 0;

                            foreach (Contact contact in metacmp.contacts)
                            {
                                Contact c = contact;
                                if (c.updated)
                                {
                                    currcout++;
                                }
                            }

                            if (currcout > maxcnt2)
                            {
                                maxcnt2 = currcout;
                                maxcmp2 = metacmp;
                            }
                        }

                        if (maxcmp2 != null)
                        {
                            // Marking the kid handled after deforming it is what lets the inner
                            // loop end. The symmetric partner is deformed and marked too, even if
                            // it was already handled.
                            DeformComponent(maxcmp2, 0);
                            maxcmp2.handled = true;
                            if (maxcmp2.node.symmetry != null)
                            {
                                MeshComponent sym = maxcmp2.node.symmetry.meshComponent;
                                DeformComponent(sym, 0);
                                sym.handled = true;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    maxcmp.handled = true;
                }
                else
                {
                    break;
                }
            }

            // Resetting the flags on both lists and on every contact leaves a clean state for the
            // next edit.
            foreach (MeshComponent meta in metaComponents)
            {
                MeshComponent metacmp = meta;
                metacmp.handled = false;
            }

            foreach (MeshComponent comp in meshComponents)
            {
                MeshComponent metacmp = comp;
                metacmp.handled = false;
                if (metacmp.contacts != null)
                {
                    foreach (Contact contact in metacmp.contacts)
                    {
                        Contact c = contact;
                        c.updated = false;
                    }
                }
            }
        }

        /// <summary>
        /// Fits a transform from the old to the new positions of the meta's updated contacts and
        /// applies it to the remaining contacts of its kids. When no contact was updated, it flags
        /// them all updated instead.
        /// </summary>
        public void DeformMetaContacts(MeshComponent meta)
        {
            if (meta.kids == null) return;
            List<Vector3d> poses = new List<Vector3d>();
            List<Vector3d> newposes = new List<Vector3d>();
            List<Contact> others = new List<Contact>();
            foreach (MeshComponent comp in meta.kids)
            {
                if (comp.contacts == null) continue;
                foreach (Contact contact in comp.contacts)
                {
                    Contact c = contact;
                    if (c.updated)
                    {
                        poses.Add(c.oldpos);
                        newposes.Add(c.pos);
                    }
                    else others.Add(c);
                }
            }

            if (poses.Count < 1)
            {
                // Nothing has moved, so every contact is flagged updated, which makes these kids
                // count in DeformPropagate's selection.
                foreach (Contact contact in others)
                {
                    Contact c = contact;
                    c.updated = true;
                }
            }
            else
            {
                Vector3d scale = new Vector3d(1, 1, 1);
                Vector3d offset = new Vector3d();
                Matrix4d resmat = null;
                Matrix4d scalemat = null;
                Matrix4d tmat = null;

                // currgraph must be set here; its ground height anchors the ground points added
                // below.
                double ymin = currgraph.ground_touch_ycoord;

                double ratio = 1;

                int n = poses.Count;

                // With one updated contact a non-ground meta gets a pure translation, since ratio
                // stays 1; a ground meta adds the contact's projection onto the ground to both
                // lists so the fit keeps the part on the ground.
                if (n < 2)
                {
                    if (!meta.isgroundcontact)
                    {
                        offset = newposes[0] - poses[0];
                        scalemat = Matrix4d.ScalingMatrix(ratio, ratio, ratio);
                        // T(new)·S·T(-old) carries the old contact onto the new one. Example: old
                        // (1,2,3) and new (1,3,3) move every other contact up by 1.
                        resmat = Matrix4d.TranslationMatrix(newposes[0]) * scalemat * Matrix4d.TranslationMatrix(new Vector3d() - poses[0]);
                    }
                    else
                    {
                        poses.Add(new Vector3d(poses[0].x, ymin, poses[0].z));
                        newposes.Add(new Vector3d(newposes[0].x, ymin, newposes[0].z));
                        FindBestTransform(poses, newposes, out scalemat, out tmat, out resmat);
                    }
                }
                else if (n == 2 && !meta.isgroundcontact)
                {
                    // Two contacts on a ground meta skip this branch and reach the last one, which
                    // adds two ground points, fitting four.
                    FindBestTransform(poses, newposes, out scalemat, out tmat, out resmat);
                }
                else if (n == 3)
                {
                    Vector3d center = new Vector3d();
                    Vector3d newcenter = new Vector3d();
                    foreach (Vector3d pos in poses)
                    {
                        center += pos;
                    }

                    foreach (Vector3d pos in newposes)
                    {
                        newcenter += pos;
                    }

                    center /= poses.Count;
                    newcenter /= newposes.Count;
                    offset = newcenter - center;

                    double mindist = double.MaxValue;
                    int mindistid = -1;

                    // Finds the new contact nearest the old centroid, then measures the angle at
                    // it between the other two.
                    for (int i = 0; i < 3; i++)
                    {
                        double mag = (newposes[i] - center).Length();
                        if (mag < mindist)
                        {
                            mindist = mag;
                            mindistid = i;
                        }
                    }
                    Vector3d left = newposes[mindistid] - newposes[(mindistid + 2) % 3];
                    Vector3d right = newposes[mindistid] - newposes[(mindistid + 1) % 3];
                    double costheta = left.Normalize().Dot(right.Normalize());

                    // cos 170° ≈ -0.985, so an angle wider than 170° counts as nearly straight.
                    // Example: three collinear contacts give a cosine of -1, and the nearest one
                    // is removed before fitting.
                    double cosang = Math.Cos(170 * Math.PI / 180);

                    if (costheta < cosang)//removing one point
                    {
                        poses.RemoveAt(mindistid);
                        newposes.RemoveAt(mindistid);
                    }

                    FindBestTransform(poses, newposes, out scalemat, out tmat, out resmat);
                }
                else
                {
                    // With four or more contacts the ground points are built from the first two
                    // contacts only.
                    if (meta.isgroundcontact)
                    {
                        poses.Add(new Vector3d(poses[0].x, ymin, poses[0].z));
                        poses.Add(new Vector3d(poses[1].x, ymin, poses[1].z));
                        newposes.Add(new Vector3d(newposes[0].x, ymin, newposes[0].z));
                        newposes.Add(new Vector3d(newposes[1].x, ymin, newposes[1].z));
                        n = poses.Count;
                    }

                    FindBestTransform(poses, newposes, out scalemat, out tmat, out resmat);
                }

                // Every branch above assigns resmat, and only contacts that were not updated are
                // moved by it.
                foreach (Contact contact2 in others)
                {
                    Contact c = contact2;
                    c.Transform(resmat);
                }
            }
        }
	}
}
