/*
 * Fits simple volume proxies (cylinders and cuboids) to mesh components and fits 3D circles to
 * user-selected vertices. It also spreads edits of one component's size or position to its
 * neighbours through shared contact points. FitComponents runs a PCA on each component's vertices
 * to get a frame and half-extents, builds both proxies from them, and keeps the one whose volume
 * is closer to the mesh's convex-hull volume. The height and width edits move the selected
 * components and their contacts, mark them handled, and call DeformPropagate, which walks
 * metaComponents and their kids and fits a transform from each part's moved contacts to its
 * unmoved ones. The handled and updated flags are state shared by that walk; they are cleared at
 * its end, so each edit starts with every flag false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using MyGeometry;
using System.Drawing.Imaging;


using mymath2d = System.Math;

namespace SmartArrangement
{
    /// <summary>
    /// 3D structure representation and rendering.
    /// </summary>
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// Sets the ground-contact flag on every selected component. For such components,
        /// DeformPropagate and the deform methods add points at the ground height to their fits.
        /// </summary>
        public void TagGroundTouching()
        {
            foreach(MeshComponent component in selectedMeshComponents)
            {
                component.isgroundcontact = true;
            }
        }

        #region fitting related
        /// <summary>
        /// Replaces each component's proxy with a freshly fitted one and turns proxy display on.
        /// Components whose PCA yields fewer than three components keep their previous proxy.
        /// </summary>
        public void FitComponents()
        {
            if (meshComponents == null) return;
            foreach (MeshComponent component in meshComponents)
            {
                Mesh m = component.mesh; 
                int npt = m.VertexCount;
                // dat holds one row per vertex (x, y, z), copied from the flat VertexPos array,
                // where vertex r starts at index 3r.
                double[,] dat = new double[npt, 3];        // Our initial data
                int ii = 0;
                double xavg = 0, yavg = 0, zavg = 0;
                int vi = 0;
                for (int r = 0; r < npt; ++r, vi += 3)
                {
                    dat[ii, 0] = m.VertexPos[vi + 0];
                    dat[ii, 1] = m.VertexPos[vi + 1];
                    dat[ii, 2] = m.VertexPos[vi + 2];
                    xavg += dat[ii, 0];
                    yavg += dat[ii, 1];
                    zavg += dat[ii, 2];
                    ii++;
                }
                // The mean is the origin of the PCA coordinates, because the Center method
                // subtracts it before projecting.
                xavg /= npt; yavg /= npt; zavg /= npt;
                Vector3d pt = new Vector3d(xavg, yavg, zavg);
                //pca
                var pca = new Accord.Statistics.Analysis.PrincipalComponentAnalysis(dat, Accord.Statistics.Analysis.AnalysisMethod.Center);
                pca.Compute();
                // A degenerate component with fewer than three principal components is skipped,
                // and its proxy is left unchanged.
                if (pca.Components.Count < 3) continue;

                // Accord orders components by decreasing eigenvalue, so axis[0] is the direction
                // of largest spread. These unit eigenvectors become the proxy frame.
                Vector3d[] axis = new Vector3d[] { 
                    new Vector3d(pca.Components[0].Eigenvector, 0).Normalize(),
                    new Vector3d(pca.Components[1].Eigenvector, 0).Normalize(),
                    new Vector3d(pca.Components[2].Eigenvector, 0).Normalize() 
                };
                // Projects the centered data onto the three axes, so transformed[r, k] is vertex
                // r's coordinate along axis[k], measured from the mean.
                double[,] transformed = pca.Transform(dat,3);

                //find mesh bounding box
                double xmax = double.MinValue, ymax = double.MinValue, zmax = double.MinValue;
                double xmin = double.MaxValue, ymin = double.MaxValue, zmin = double.MaxValue;
                for (int r = 0, v = 0; r < npt; ++r, v += 3)
                {
                    if (xmax < transformed[r, 0]) xmax = transformed[r, 0];
                    if (xmin > transformed[r, 0]) xmin = transformed[r, 0];
                    if (ymax < transformed[r, 1]) ymax = transformed[r, 1];
                    if (ymin > transformed[r, 1]) ymin = transformed[r, 1];
                    if (zmax < transformed[r, 2]) zmax = transformed[r, 2];
                    if (zmin > transformed[r, 2]) zmin = transformed[r, 2];
                }

                // Box center and half-extent per axis, in PCA coordinates. For example, x
                // coordinates from -1 to 3 give xc = 1 and xlen = 2.
                double xc = (xmax + xmin) / 2;
                double xlen = (xmax - xmin) / 2;
                double yc = (ymax + ymin) / 2;
                double ylen = (ymax - ymin) / 2;
                double zc = (zmax + zmin) / 2;
                double zlen = (zmax - zmin) / 2;

                // Moves the mean to the box center in world space: each PCA-space offset is
                // multiplied by its axis and added, so with xc = 1 the point shifts one unit along
                // axis[0].
                pt = pt + axis[0] * xc + axis[1] * yc + axis[2] * zc;
                Vector3d scale = new Vector3d(xlen, ylen, zlen);
                PolyProxy cylinderproxy = this.FitCylinder(m, pt, scale, axis);
                PolyProxy cuboidproxy = this.FitCuboid(m, pt, scale, axis);
                // Both costs are 1 minus hull volume over proxy volume, so the proxy with less
                // empty space around the hull wins. A tie goes to the cuboid.
                component.proxy = cylinderproxy.fittingcost < cuboidproxy.fittingcost ? cylinderproxy : cuboidproxy;
            }
            // These flags are set even when every component was skipped.
            this.proxyFitted = true;
            this.ShowComponentProxy = true;
        }

        /// <summary>
        /// Refits the selected components' proxies as the requested type. It reuses each proxy's
        /// stored center, half-extents and frame axes instead of running PCA again, then repaints.
        /// </summary>
        public void RefitComponents(ProxyType type)
        {
            if (selectedMeshComponents.Count < 1) return;
            foreach (MeshComponent component in selectedMeshComponents)
            {
                PolyProxy p = component.proxy;
                // A proxy already of the requested type is kept, and so is a missing one; the others
                // are refitted from the stored frame and half-extents.
                if (p == null || p.type == type) continue;
                Vector3d pt = p.center.pos;
                Vector3d scale = p.scale;
                CoordinateFrame frame = p.frame;
                Vector3d[] axis = new Vector3d[]{frame.x, frame.y, frame.z};
                switch (type)
                {
                    case ProxyType.CYLINDER:
                        component.proxy = FitCylinder(component.mesh, pt, scale, axis);
                        break;
                    case ProxyType.CUBOID:
                        component.proxy = FitCuboid(component.mesh, pt, scale, axis);
                        break;
                    case ProxyType.GC:
                        // The GC branch builds its result from the mesh alone and ignores the
                        // stored center, scale and frame.
                        component.proxy = FitGeneralizedCylinder(component.mesh);
                        break;
                    default:
                        break;
                }
            }
            this.Refresh();
        }

        /// <summary>
        /// Fits a cylinder whose axis is one of the three frame axes. When mesh.vol is zero, the
        /// mesh's convex-hull volume is computed and cached there, so the cuboid fit that follows
        /// reuses it.
        /// </summary>
        public PolyProxy FitCylinder(Mesh mesh, Vector3d center, Vector3d scale, Vector3d[] axes)
        {
            if (mesh.vol == 0)
            {
                ConvexHull hull = new ConvexHull(mesh);
                mesh.vol = hull.Volume;
            }
            int bestaxis = 0;
            double bestcost = 100000000;
            double radius = 0;
            double h = 0;
            // Tries each axis k as the cylinder axis, with a radius large enough to cover both
            // other half-extents. With scale (1, 1, 3), k = 2 gives radius 1 and volume 6π ≈ 18.8,
            // while k = 0 gives radius 3 and volume 18π ≈ 56.5. The cost grows with cylinder
            // volume, so the long axis wins.
            for (int k = 0; k < 3; k++)
            {
                int s = (k + 1) % 3;
                int t = (k + 2) % 3;
                double cylinderR = mymath2d.Max(scale[s], scale[t]);
                double cylinderVol = cylinderR * cylinderR * Math.PI * scale[k] * 2;
                // For example, a hull filling 80% of the candidate cylinder gives cost 0.2.
                double cost = 1 - mesh.vol / cylinderVol;
                if (bestcost > cost)
                {
                    bestcost = cost;
                    bestaxis = k;
                    radius = cylinderR;
                    h = scale[k];
                }
            }

            // The template cylinder lies along +z, so it is scaled to radius and half-height
            // before it is rotated.
            PolyProxy p = PolyProxy.CreateCylinder(16);
            Matrix4d transMat = Matrix4d.TranslationMatrix(center);
            Matrix4d scaleMat = Matrix4d.ScalingMatrix(radius, radius, h);
            Matrix4d rotMat = Matrix4d.IdentityMatrix();
            Vector3d defaultAxis = new Vector3d(0, 0, 1);
            // This is the rotation axis that takes +z onto the chosen axis. When the two are
            // parallel or opposite, the cross product is zero, its normalization gives NaN, and
            // the rotation is skipped; the cylinder still lies on the same line.
            Vector3d rot = defaultAxis.Cross(axes[bestaxis]).Normalize();
            if (!double.IsNaN(rot.x))
            {
                double angle0 = Math.Acos(defaultAxis.Dot(axes[bestaxis]));
                rotMat = Matrix4d.RotationMatrix(rot, angle0);
            }

            // Matrices apply right to left: scale the template, rotate it onto the axis, then move
            // it to the center.
            p.Transform(transMat * rotMat * scaleMat);
            p.Update3DPos();
            // The stored frame and scale are the full PCA ones, not the radius and height, so
            // RefitComponents can rebuild either proxy type from them.
            p.frame = new CoordinateFrame(center, axes[0], axes[1], axes[2]);
            p.scale = scale;
            p.fittingcost = bestcost;
            p.type = ProxyType.CYLINDER;
            return p;
        }
        
        /// <summary>
        /// The box has the given half-extents, so its volume is 8·x·y·z. Half-extents (1, 2, 3)
        /// give 48, and a hull volume of 36 then gives cost 0.25.
        /// </summary>
        public PolyProxy FitCuboid(Mesh mesh, Vector3d center, Vector3d scale, Vector3d[] axes)
        {
            if (mesh.vol == 0)
            {
                ConvexHull hull = new ConvexHull(mesh);
                mesh.vol = hull.Volume;
            }
            double cuboidVol = scale.x * scale.y * scale.z * 8.0f;
            double cost = 1 - mesh.vol / cuboidVol;

            PolyProxy p = PolyProxy.CreateCuboid(center, scale);
            // The frame axes form the rotation. [3, 3] is set to 1 so the 4×4 matrix is
            // homogeneous, and the cuboid is turned about center.
            Matrix3d m = new Matrix3d(axes[0], axes[1], axes[2]);
            Matrix4d transMat = new Matrix4d(m);
            transMat[3, 3] = 1;
            p.Transform(transMat, center);
            p.Update3DPos();
            p.frame = new CoordinateFrame(center, axes[0], axes[1], axes[2]);
            p.scale = scale;
            p.fittingcost = cost;
            p.type = ProxyType.CUBOID;
            return p;
        }

        /// <summary>
        /// Fits a circle to surface points with normals, taking the circle's plane normal as the
        /// direction most perpendicular to all point normals. pos and nor must be parallel lists.
        /// Returns null when no refinement pass finds more than three points near the plane.
        /// Otherwise it also sets prevFitCircle to the circle before optimization and samplepoints
        /// to the points used.
        /// </summary>
        public Circle3D GetBestFit3DCircle(List<Vector3d> pos, List<Vector3d> nor)
        {
            int N = pos.Count;
            Vector3d avgpos = new Vector3d();
            int i;
            for(i =0; i < N;i++)
            {
                avgpos += pos[i];
            }
            avgpos /= (double)(N);
            // S sums n·nᵀ over all normals. Its smallest eigenvector is the unit direction with
            // the least squared projection onto the normals, which for a ring on a round surface
            // is the ring's axis.
            Matrix3d S = new Matrix3d();
            for (i = 0; i < N; i++)
            {
                S += nor[i].OuterCross(nor[i]);
            }
            Vector3d fdir = S.SmallestEigenVector();
            Vector3d planeNror = fdir.Normalize();
            List<Vector3d> samplepts = null;
            // Four passes keep the points within 0.02 of the plane through avgpos under the
            // current normal, then re-estimate the normal from those points' normals only. avgpos
            // stays fixed across passes, and a pass with three or fewer points keeps the previous
            // normal and samples.
            for (i = 0; i < 4; i++)
            {
                S = new Matrix3d();
                List<Vector3d> tmppos = new List<Vector3d>();
                for (int j = 0; j < N; j++)
                {
                    // check every one
                    double d = mymath2d.Abs((pos[j] - avgpos).Dot(planeNror));
                    if (d < 0.02)
                    {
                        S += nor[j].OuterCross(nor[j]);
                        tmppos.Add(pos[j]);
                    }
                }
                if (tmppos.Count > 3)
                {
                    fdir = S.SmallestEigenVector();
                    planeNror = fdir.Normalize();
                    samplepts = tmppos;
                }
            }
            if (samplepts != null)
            {
                List<double> tmppos = new List<double>();
                foreach (Vector3d p in samplepts)
                {
                    Vector3d apos = p;
                    tmppos.AddRange(apos.ToArray());
                }
                Vector3d normal;
                Vector3d centroid;
                // The least-squares plane through the samples supplies a centroid, which becomes
                // the origin of the 2D circle fit.
                LSFittingPackage.OrthogonalPlaneFit3(samplepts.Count, tmppos.ToArray(), out normal, out centroid);

                avgpos = centroid;
                planeNror = planeNror.Normalize();
                // axisu is perpendicular to the normal and lies in the xy plane. For a normal
                // along z, (y, -x, 0) is zero, so (0, 1, 0) is used instead.
                Vector3d axisu = new Vector3d(planeNror.y, -planeNror.x, 0).Normalize();
                if (planeNror.x == 0 && planeNror.y == 0) axisu = new Vector3d(0, 1, 0);
                Vector3d axisv = axisu.Cross(planeNror).Normalize();
                // Multiplying an offset by axismat gives its coordinates along axisv, axisu and
                // the normal. The third coordinate, the height above the plane, is dropped.
                Matrix3d axismat = new Matrix3d(axisv, axisu, planeNror).Transpose();
                List<double> localpts = new List<double>();
                foreach (Vector3d p in samplepts)
                {
                    Vector3d apos = p;
                    Vector3d tmp = axismat * (apos - avgpos);
                    localpts.Add(tmp.x); localpts.Add(tmp.y);
                }
                // The initial guess uses the 2D mean of the projected points as center and the
                // mean distance to it as radius. For example, points (1, 0), (-1, 0), (0, 1) and
                // (0, -1) give center (0, 0) and radius 1.
                Vector2d center = new Vector2d();
                double radi = 0;
                int t, ti;
                for (t = 0, ti = 0; t < localpts.Count / 2; t++, ti += 2)
                {
                    center.x += localpts[ti];
                    center.y += localpts[ti + 1];
                }
                center.x /= (localpts.Count / 2);
                center.y /= (localpts.Count / 2);
                for (t = 0, ti = 0; t < localpts.Count / 2; t++, ti += 2)
                {
                    Vector2d corr = new Vector2d(localpts[ti], localpts[ti + 1]);
                    double dist = (corr - center).Length();
                    radi += dist;
                }
                radi /= (localpts.Count / 2);
                // Maps the 2D center back to world space by inverting the frame and adding the
                // centroid.
                Vector3d circlecenter = axismat.Inverse() * new Vector3d(center.x, center.y, 0) + avgpos;
                Circle3D c = new Circle3D(circlecenter, planeNror, radi);
                prevFitCircle = c; 
                // CircleLMOptimizer refines (cx, cy, r), starting from the averaged guess. res
                // returns the refined values in the same order and replaces the guess.
                CircleLMOptimizer circleFitting = new CircleLMOptimizer();            
                circleFitting.Init(new double[] { center.x, center.y, radi}, localpts.ToArray());
                double[] res = circleFitting.LMOptimize();
                center = new Vector2d(res[0], res[1]);
                radi = res[2];
                samplepoints = samplepts;
                Vector3d circlecenter1 = axismat.Inverse() * new Vector3d(center.x, center.y, 0) + avgpos;

                Circle3D fitcircle = new Circle3D(circlecenter1, planeNror, radi);
                return fitcircle;
            }
            else return null;
        }

        /// <summary>
        /// Collects the vertices of selected components whose screen projection falls inside both
        /// the viewport and the mouse-swept rectangle. It fits a 3D circle to them and stores the
        /// result, possibly null, in currFitCircle.
        /// </summary>
        public void Fit3DCircle2SelectedPoints()
        {
            if (selectedMeshComponents.Count < 1)
                return;
            // Find the rectangle the mouse swept out in image coordinates.
            var mp0 = Vector2d.Min(mouseDownPosition, currMousePosition);
            // mp1 is the rectangle's size, so dragging from (50, 80) to (10, 20) gives origin (10,
            // 20) and size (40, 60).
            var mp1 = Vector2d.Max(mouseDownPosition, currMousePosition) - mp0;
            var mouseSweep = new Rectangle((int)mp0.x, (int)mp0.y, (int)mp1.x, (int)mp1.y);

            // Find the rectangle the whole viewport occupies in image coordinates.
            var viewport = new Rectangle(0, 0, Width, Height);

            // Refreshes glProjector from the current view before any vertex is projected.
            ObtainGLProjector();

            var projector = glProjector;

            var positions = new List<Vector3d>();
            var normals = new List<Vector3d>();

            // With ignoreDepth true, the depth comparison short-circuits, so hidden vertices
            // inside the rectangle are kept too.
            bool ignoreDepth = true;
            double depth_threshold = depthTolerance;
            foreach (MeshComponent component in selectedMeshComponents)
            {
                for (int t = 0; t < component.mesh.VertexCount; t++)
                {
                    // Vertex t starts at index 3t of both the flat position array and the flat
                    // normal array.
                    var v = new Vector3d(component.mesh.VertexPos, t * 3);
                    var p = projector.Project(v);
                    if (viewport.Contains((int)p.x, (int)p.y))
                    {
                        bool pass = mouseSweep.Contains((int)p.x, (int)p.y);
                        pass &= ignoreDepth || (projector.GetDepthValue((int)p.x, (int)p.y) - p.z >= depth_threshold);
                        if (pass)
                        {
                            positions.Add(v);
                            normals.Add(new Vector3d(component.mesh.VertexNormal, t * 3));
                        }
                    }
                }
            }
            currFitCircle = GetBestFit3DCircle(positions, normals);
        }

        #region Generalized Cylinder
        /// <summary>
        /// For each vertex, slices the mesh with a plane through that vertex, refines the slice
        /// normal from nearby normals, and fits a circle to the slice. The circles go to
        /// tmp_circles, and the method returns null. Each of the four passes scans all vertices, so
        /// the work grows with the square of the vertex count.
        /// </summary>
        public PolyProxy FitGeneralizedCylinder(Mesh mesh)
        {
            double[] pos = mesh.VertexPos;
            double[] nor = mesh.VertexNormal;

            int npt = mesh.VertexCount;
            List<Circle3D> gcircles = new List<Circle3D>();
            for (int id = 0; id < npt; id++)
            {
                Vector3d tpos = new Vector3d(pos, id * 3);
                Vector3d tnor = new Vector3d(nor, id * 3);
                // The starting slice normal is the vertex normal turned 90 degrees in the xy
                // plane. The first pass measures distance along this unnormalized vector; later
                // passes use a unit normal.
                Vector3d planeNror = new Vector3d(tnor.y, -tnor.x, 0);
                List<Vector3d> samplepts = null;
                for (int i = 0; i < 4; i++)
                {
                    Matrix3d S = new Matrix3d();
                    List<Vector3d> tmppos = new List<Vector3d>();
                    for (int j = 0; j < npt; j++)
                    {
                        // The vertex itself is excluded. Offsets are taken from tpos, which is the
                        // origin of the 2D fit here instead of a plane-fit centroid.
                        if (j == id)
                            continue;
                        Vector3d p = new Vector3d(pos, j * 3);
                        double d = mymath2d.Abs((p - tpos).Dot(planeNror));
                        if (d < 0.02)
                        {
                            Vector3d n = new Vector3d(nor, j * 3);
                            S += n.OuterCross(n);
                            tmppos.Add(p);
                        }
                    }
                    if (tmppos.Count > 3)
                    {
                        Vector3d fdir = S.SmallestEigenVector();
                        planeNror = fdir.Normalize();
                        samplepts = tmppos;
                    }
                }
                if (samplepts != null)
                {
                    Vector3d axisu = new Vector3d(planeNror.y, -planeNror.x, 0).Normalize();
                    if (planeNror.x == 0 && planeNror.y == 0) axisu = new Vector3d(0, 1, 0);
                    Vector3d axisv = axisu.Cross(planeNror);
                    Matrix3d axismat = new Matrix3d(axisv, axisu, planeNror).Transpose();
                    List<double> localpts = new List<double>();
                    foreach (Vector3d p in samplepts)
                    {
                        Vector3d tmp = axismat * (p - tpos);
                        localpts.Add(tmp.x); localpts.Add(tmp.y);
                    }
                    Vector2d center = new Vector2d();
                    double radi = 0;
                    int t, ti;
                    for (t = 0, ti = 0; t < localpts.Count / 2; t++, ti += 2)
                    {
                        center.x += localpts[ti];
                        center.y += localpts[ti + 1];
                    }
                    center.x /= (localpts.Count / 2);
                    center.y /= (localpts.Count / 2);
                    for (t = 0, ti = 0; t < localpts.Count / 2; t++, ti += 2)
                    {
                        Vector2d corr = new Vector2d(localpts[ti], localpts[ti + 1]);
                        double dist = (corr - center).Length();
                        radi += dist;
                    }
                    radi /= (localpts.Count / 2);
                    CircleLMOptimizer circleFitting = new CircleLMOptimizer();
                    circleFitting.Init(new double[] { center.x, center.y, radi }, localpts.ToArray());
                    double[] res = circleFitting.LMOptimize();
                    // Converts the refined center back to world space relative to tpos.
                    Vector3d circlecenter = axismat.Inverse() * new Vector3d(res[0], res[1], 0) + tpos;
                    radi = res[2];
                    Circle3D fitcircle = new Circle3D(circlecenter, planeNror, radi);
                    gcircles.Add(fitcircle);
                }
            }
            tmp_circles = gcircles;
            return null;
        }
        #endregion
        #endregion

        #region deformation related
        /// <summary>
        /// Hands contact detection to the current graph, and does nothing when no graph is loaded.
        /// </summary>
        public void ComputeContacts()
        {
            if (currgraph != null) currgraph.ComputeContacts();
        }

        /// <summary>
        /// Moves each selected component vertically by 2·|y|·ratio, where y is the old bounding-box
        /// center height. For example, y = -0.5 and ratio 0.1 give a move of +0.1, whatever the
        /// sign of y. The moved components are marked handled, so DeformPropagate treats them as
        /// sources and leaves them alone.
        /// </summary>
        public void ChangeComponentHeight(double ratio)
        {
            if (selectedMeshComponents.Count < 1)
                return;
            foreach (MeshComponent component in selectedMeshComponents)
            {
                double h = component.boundingBox.center.oldpos.y;
                double dist = h * Math.Sign(h) * ratio * 2;
                Matrix4d trans = Matrix4d.TranslationMatrix(new Vector3d(0, dist, 0));
                component.TransFromOld(trans);
                if (component.contacts != null)
                {
                    foreach (Contact c in component.contacts)
                    {
                        c.Transform(trans);
                    }
                }
                component.handled = true;
            }
            DeformPropagate();
        }

        /// <summary>
        /// Multiplies the x coordinates of each selected component's mesh, proxy and bounding box
        /// by ratio, relative to x = 0, since a plain scaling matrix has no pivot. Ratio 2 moves a
        /// vertex at x = 1.5 to x = 3. Then it propagates like the height change.
        /// </summary>
        public void ChangeComponentWidth(double ratio)
        {
            if(selectedMeshComponents.Count < 1)
                return;
            foreach(MeshComponent component in selectedMeshComponents)
            {
                Matrix4d trans = Matrix4d.ScalingMatrix(ratio, 1, 1);
                component.mesh.TransformFromOld(trans);
                if (component.proxy != null) component.proxy.TransFromOld(trans);
                component.boundingBox.TransFromOld(trans);
                // As in the height change, components without contacts skip this loop.
                if (component.contacts != null)
                {
                    foreach(Contact c in component.contacts)
                        c.Transform(trans);
                }
                component.handled = true;
            }
            DeformPropagate();
        }

        /// <summary>
        /// Greedy propagation over metaComponents. It returns without work when either component
        /// list is missing.
        /// </summary>
        public void DeformPropagate()
        {
            if (meshComponents == null || metaComponents == null)
                return;
            while (true)
            {
                // Picks the unhandled meta whose unhandled kids carry the most updated contacts,
                // with ties going to the earlier meta. Starting at int.MinValue means a meta with
                // zero such contacts is still picked, so every meta is visited once before the
                // loop ends.
                int maxvalidct = int.MinValue;
                MeshComponent start = null;
                foreach (MeshComponent comp in metaComponents)
                {
                    MeshComponent meta = comp;
                    if (meta.handled)
                        continue;
                    int validcontact = 0;
                    foreach (MeshComponent kid in meta.kids)
                    {
                        if (kid.handled || kid.contacts == null)
                            continue;
                        int ct = 0;
                        foreach (Contact c in kid.contacts)
                        {
                            if (c.updated)
                                ct++;
                        }
                        validcontact += ct;
                    }
                    if (validcontact > maxvalidct)
                    {
                        maxvalidct = validcontact;
                        start = meta;
                    }                    
                }
                if (start != null)
                {
                    // Ground-contact metas first move their kids' unupdated contacts through
                    // DeformMetaContacts.
                    if(start.isgroundcontact)
                    {
                        DeformMetaContacts(start);
                    }
                    // Kids of the chosen meta are deformed one at a time, most updated contacts
                    // first, and the counts are recomputed after each one. Kids without contacts
                    // are never chosen, which lets this loop stop.
                    while (true) {
                        int maxvalidct1 = int.MinValue;
                        MeshComponent start1 = null;
                        foreach (MeshComponent comp in start.kids)
                        {
                            MeshComponent meta = comp;
                            if (meta.handled || meta.contacts == null)
                                continue;
                            int validcontact1 = 0;
                            foreach (Contact c in meta.contacts)
                            {
                                if (c.updated)
                                    validcontact1++;
                            }
                            if (validcontact1 > maxvalidct1)
                            {
                                maxvalidct1 = validcontact1;
                                start1 = meta;
                            }
                        }
                        if (start1 != null)
                        {
                            DeformComponent(start1);
                            start1.handled = true;
                        }
                        else break;
                    }
                    start.handled = true;
                }
                else break;
            }
            // Resets every handled and updated flag so the next edit starts with them all false.
            // The meta list is reset on its own because it is walked separately.
            foreach (MeshComponent comp in metaComponents)
            {
                MeshComponent meta = comp;
                meta.handled = false;
            }
            foreach (MeshComponent comp in meshComponents)
            {
                MeshComponent meta = comp;
                meta.handled = false;
                if (meta.contacts != null)
                {
                    foreach (Contact c in meta.contacts)
                    {
                        c.updated = false;
                    }
                }
            }
        }

        /// <summary>
        /// Fits one transform that carries the updated contacts of all the meta's kids from oldpos
        /// to pos, and applies it to the kids' other contacts. If no contact is updated, the others
        /// are only flagged updated, so later DeformComponent calls count them as anchor pairs.
        /// Reads currgraph.ground_touch_ycoord, so a graph must be loaded.
        /// </summary>
        public void DeformMetaContacts(MeshComponent meta)
        {
            if (meta.kids == null)
                return;
            List<Vector3d> srcpts = new List<Vector3d>();
            List<Vector3d> tarpts = new List<Vector3d>();
            List<Contact> contacts = new List<Contact>();
            foreach (MeshComponent comp in meta.kids)
            {
                if (comp.contacts == null)
                    continue;
                foreach (Contact cc in comp.contacts)
                {
                    Contact c = cc;
                    if (c.updated)
                    {
                        srcpts.Add(c.oldpos);
                        tarpts.Add(c.pos);
                    }
                    else contacts.Add(c);
                }
            }
            // at least one boxes contains the "updated" contact
            if (srcpts.Count < 1)
            {
                foreach (Contact c in contacts)
                {
                    c.updated = true;
                }
                return;
            }
            Vector3d scale = new Vector3d(1, 1, 1);
            Vector3d trans = new Vector3d();
            Matrix4d trans1 = null, rot = null, scale1 = null;
            double ground_height = currgraph.ground_touch_ycoord;
            double yscale = 1;
            int ct = srcpts.Count;
            // A single pair without ground contact gives a pure translation by tarpts[0] -
            // srcpts[0], since yscale stays 1 and the scaling matrix is the identity.
            if (ct < 2)
            {
                if (!meta.isgroundcontact)
                {
                    trans = tarpts[0] - srcpts[0];
                    scale1 = Matrix4d.ScalingMatrix(yscale, yscale, yscale);
                    trans1 = Matrix4d.TranslationMatrix(tarpts[0]) * scale1 * Matrix4d.TranslationMatrix(new Vector3d() - srcpts[0]);
                    
                }else
                {
                    // With ground contact, the point's ground projection is added to both lists,
                    // turning one pair into two. For example, src (0, 1, 0) → tar (0, 1.5, 0) with
                    // ground 0 gives a vertical stretch of 1.5 that maps (0, 0, 0) to itself, so
                    // the ground point stays put.
                    srcpts.Add(new Vector3d(srcpts[0].x, ground_height, srcpts[0].z));
                    tarpts.Add(new Vector3d(tarpts[0].x, ground_height, tarpts[0].z));
                    FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);
                }
            }
            else if (ct == 2 && !meta.isgroundcontact)
            {
                // Two pairs without ground contact go straight to the two-point fit. Two pairs
                // with ground contact fall through to the last branch.
                FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);
            }
            else if (ct == 3)
            {
                //find the most likely contact point 
                Vector3d src_center = new Vector3d(), tar_center = new Vector3d();
                foreach (Vector3d pos in srcpts)
                    src_center += pos;
                foreach (Vector3d pos in tarpts)
                    tar_center += pos;
                src_center /= srcpts.Count;
                tar_center/=tarpts.Count;
                trans = tar_center - src_center;
                // maxdist tracks the smallest distance, so the target nearest the source centroid
                // becomes the candidate for removal.
                double maxdist = double.MaxValue;
                int removeid = -1;
                for (int i = 0; i < 3; i++ )
                {
                    Vector3d center = tarpts[i];
                    double d = ((center - src_center) ).Length();
                    if (d < maxdist)
                    {
                        maxdist = d;
                        removeid = i;
                    }
                }
                // ang is the cosine of the angle at the candidate between its edges to the other
                // two targets. Below cos 170° ≈ -0.985, the three points are nearly collinear with
                // the candidate in the middle, so it is dropped and the two outer points are
                // fitted.
                Vector3d ep0 = tarpts[removeid] - tarpts[(removeid + 2) % 3];
                Vector3d ep1 = tarpts[removeid] - tarpts[(removeid + 1) % 3];
                double ang = ep0.Normalize().Dot(ep1.Normalize());
                double global_threshold = mymath2d.Cos((Math.PI / 180) * 170);
                if (ang < global_threshold)
                {
                    srcpts.RemoveAt(removeid);
                    tarpts.RemoveAt(removeid);
                }
                FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);
                
            }
            else
            {
                // This branch covers two pairs with ground contact, or four or more pairs.
                // Ground-contact parts add the ground projections of the first two points before
                // the general per-axis fit, so two pairs become four.
                if (meta.isgroundcontact)
                {
                    srcpts.Add(new Vector3d(srcpts[0].x, ground_height, srcpts[0].z));
                    srcpts.Add(new Vector3d(srcpts[1].x, ground_height, srcpts[1].z));
                    tarpts.Add(new Vector3d(tarpts[0].x, ground_height, tarpts[0].z));
                    tarpts.Add(new Vector3d(tarpts[1].x, ground_height, tarpts[1].z));
                    ct = srcpts.Count;
                }
                FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);
            }
            // Only the contacts that were not updated are moved; the updated ones supplied the
            // targets.
            foreach (Contact c in contacts)
            {
                c.Transform(trans1);
            }
        }

        /// <summary>
        /// Runs the same fit as DeformMetaContacts over one component's own contacts, and also
        /// applies the result to the component through TransFromOld. A component whose contacts are
        /// all unupdated is left in place, and its contacts are only flagged updated.
        /// </summary>
        public void DeformComponent(MeshComponent component)
        {
            if (component.contacts == null)
                return;

            List<Vector3d> srcpts = new List<Vector3d>();
            List<Vector3d> tarpts = new List<Vector3d>();
            List<Contact> contacts = new List<Contact>();
                foreach (Contact cc in component.contacts)
                {
                    Contact c = cc;
                    if (c.updated)
                    {
                        srcpts.Add(c.oldpos);
                        tarpts.Add(c.pos);
                    }
                    else contacts.Add(c);
                }
            // at least one boxes contains the "updated" contact
            if (srcpts.Count < 1)
            {
                foreach (Contact c in contacts)
                {
                    c.updated = true;
                }
                return;
            }
            Vector3d scale = new Vector3d(1, 1, 1);
            Vector3d trans = new Vector3d();
            Matrix4d trans1 = null, rot = null, scale1 = null;
            double ground_height = currgraph.ground_touch_ycoord;
            double yscale = 1;
            int ct = srcpts.Count;
            if (ct < 2)
            {
                if (!component.isgroundcontact)
                {
                    trans = tarpts[0] - srcpts[0];
                    scale1 = Matrix4d.ScalingMatrix(yscale, yscale, yscale);
                    trans1 = Matrix4d.TranslationMatrix(tarpts[0]) * scale1 * Matrix4d.TranslationMatrix(new Vector3d() - srcpts[0]);

                }
                else
                {
                    srcpts.Add(new Vector3d(srcpts[0].x, ground_height, srcpts[0].z));
                    tarpts.Add(new Vector3d(tarpts[0].x, ground_height, tarpts[0].z));
                    FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);
                }
            }
            else if (ct == 2 && !component.isgroundcontact)
            {
                FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);
            }
            else if (ct == 3)
            {
                //find the most likely contact point 
                Vector3d src_center = new Vector3d(), tar_center = new Vector3d();
                foreach (Vector3d pos in srcpts)
                    src_center += pos;
                foreach (Vector3d pos in tarpts)
                    tar_center += pos;
                src_center /= srcpts.Count;
                tar_center /= tarpts.Count;
                trans = tar_center - src_center;
                double maxdist = double.MaxValue;
                int removeid = -1;
                for (int i = 0; i < 3; i++)
                {
                    Vector3d center = tarpts[i];
                    double d = ((center - src_center)).Length();
                    if (d < maxdist)
                    {
                        maxdist = d;
                        removeid = i;
                    }
                }
                Vector3d ep0 = tarpts[removeid] - tarpts[(removeid + 2) % 3];
                Vector3d ep1 = tarpts[removeid] - tarpts[(removeid + 1) % 3];
                double ang = ep0.Normalize().Dot(ep1.Normalize());
                double global_threshold = mymath2d.Cos((Math.PI / 180) * 170);
                if (ang < global_threshold)
                {
                    srcpts.RemoveAt(removeid);
                    tarpts.RemoveAt(removeid);
                }
                FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);

            }
            else
            {
                if (component.isgroundcontact)
                {
                    srcpts.Add(new Vector3d(srcpts[0].x, ground_height, srcpts[0].z));
                    srcpts.Add(new Vector3d(srcpts[1].x, ground_height, srcpts[1].z));
                    tarpts.Add(new Vector3d(tarpts[0].x, ground_height, tarpts[0].z));
                    tarpts.Add(new Vector3d(tarpts[1].x, ground_height, tarpts[1].z));
                    ct = srcpts.Count;
                }
                FindBestTransform(srcpts, tarpts, out scale1, out rot, out trans1);
            }
            // trans1 was fitted from oldpos to pos of the updated contacts, so the same matrix
            // moves the component's geometry along with them.
            component.TransFromOld(trans1);
            foreach (Contact c in contacts)
            {
                c.Transform(trans1);

            }
        }

        /// <summary>
        /// Fits a transform from source to target points: S is the scale, T the translation between
        /// centers, and Q the composite that callers apply. Two points get an axial stretch plus an
        /// optional rotation; any other count gets per-axis scaling about the centroids, with no
        /// rotation. Both lists must be non-empty and of equal length.
        /// </summary>
        public void FindBestTransform(List<Vector3d> srcpts, List<Vector3d> tarpts, out Matrix4d S, out Matrix4d T, out Matrix4d Q)
        {
            int ct = srcpts.Count;
            if (ct == 2)
            {
                Vector3d sc = (srcpts[0] + srcpts[1]) / 2;
                Vector3d tc = (tarpts[0] + tarpts[1]) / 2;
                Vector3d sde = srcpts[1] - srcpts[0];
                Vector3d tde = tarpts[1] - tarpts[0];
                // Flipping sde when it points away from tde keeps the rotation at or below 90
                // degrees, because a segment listed in reverse order lies on the same line.
                if (sde.Dot(tde) < 0)
                    sde = new Vector3d() - sde;
                // Stretch factor along the segment; for example, lengths 2 and 3 give 1.5.
                double scale = tde.Length() / sde.Length();
                // Scaling only z, then conjugating by the frame whose third axis is the source
                // direction, stretches along the segment and leaves perpendicular directions
                // unchanged.
                S = Matrix4d.ScalingMatrix(1, 1, scale);
                Vector3d axisn = sde.Normalize();
                Vector3d axisu = new Vector3d(sde.y, -sde.x, 0).Normalize();
                // axisu is perpendicular to the segment in the xy plane. A vertical segment makes
                // (y, -x, 0) zero, so the x axis is used instead.
                if (sde.x == 0 && sde.y == 0)
                    axisu = new Vector3d(1, 0, 0);
                Vector3d axisv = axisn.Cross(axisu).Normalize();
                Matrix3d mat = new Matrix3d(axisu, axisv, axisn);
                Matrix4d mat4d = new Matrix4d(mat);
                mat4d[3,3] = 1;
                S = mat4d * S * mat4d.Inverse();

                Matrix4d useq = Matrix4d.IdentityMatrix();
                double cosvar = sde.Normalize().Dot(tde.Normalize());
                //10 degree -> none rotation
                if (cosvar < mymath2d.Cos(Math.PI / 180 * 10))
                {
                    // The rotation axis is perpendicular to both directions, and the angle comes
                    // from the same cosine, which turns sde onto tde.
                    Vector3d rotaxis = sde.Cross(tde);
                    Vector3d n = rotaxis.Normalize();
                    double angle = mymath2d.Acos(cosvar);
                    useq = Matrix4d.RotationMatrix(n, angle);
                }
                T = Matrix4d.TranslationMatrix(tc - sc);
                // Q moves the source midpoint to the origin, stretches, rotates, and then moves it
                // to the target midpoint, so Q maps sc exactly onto tc.
                Q =  Matrix4d.TranslationMatrix(tc) * useq * S * Matrix4d.TranslationMatrix(new Vector3d() - sc);
            }
            else
            {
                // In the general case, the centroids give the translation T.
                Vector3d srcc = new Vector3d(), tarc = new Vector3d();
                foreach (Vector3d p in srcpts)
                    srcc += p;
                foreach (Vector3d p in tarpts)
                    tarc += p;
                srcc /= srcpts.Count;
                tarc /= tarpts.Count;
                Vector3d glo_trans = tarc - srcc;
                T = Matrix4d.TranslationMatrix(glo_trans);
                int n = srcpts.Count;
                double xscale = 0, yscale = 0, zscale = 0;
                double sxx = 0, syy = 0, szz = 0;
                // Per-axis scale is the least-squares ratio of target to source offsets from each
                // centroid; when every source offset on an axis is zero it is NaN, which is
                // replaced by 1 below.
                for (int i = 0; i < n; i++)
                {
                    Vector3d s = srcpts[i] - srcc;
                    Vector3d t = tarpts[i] - tarc;
                    xscale += t.x * s.x;
                    yscale += t.y * s.y;
                    zscale += t.z * s.z;
                    sxx += s.x * s.x;
                    syy += s.y * s.y;
                    szz += s.z * s.z;
                }
                xscale /= sxx; yscale /= syy; zscale /= szz;
                if (double.IsNaN(xscale) || double.IsInfinity(xscale))
                {
                    xscale = 1;
                }
                if (double.IsNaN(yscale) || double.IsInfinity(yscale))
                {
                    yscale = 1;
                }
                if (double.IsNaN(zscale) || double.IsInfinity(zscale))
                {
                    zscale = 1;
                }
                Vector3d scale = new MyGeometry.Vector3d(xscale, yscale, zscale);
                
                // Throws only on a NaN that survives the replacements above, such as a NaN input
                // coordinate reaching the centroid translation.
                if (double.IsNaN(scale.x) || double.IsNaN(glo_trans.x))
                    throw new Exception();
                
                S = Matrix4d.ScalingMatrix(scale.x, scale.y, scale.z);
                // Q scales offsets from the source centroid and places them around the target
                // centroid. For example, x offsets of ±1 mapped to ±2 give xscale = 4 / 2 = 2, and
                // Q maps srcc to tarc.
                Q = Matrix4d.TranslationMatrix(tarc) * S * Matrix4d.TranslationMatrix(new Vector3d() - srcc);
            }
        }
       
        #endregion
    }
}
