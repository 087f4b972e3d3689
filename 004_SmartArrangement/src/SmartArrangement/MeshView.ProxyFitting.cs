/*
 * Fits cuboid and cylinder proxies to mesh components, fits 3D circles to tube-like point sets,
 * draws the component graph, and propagates height or width edits through contact points to the
 * rest of the model. FitComponents runs PCA on each component's vertices to get axes, a center and
 * half-extents, builds both proxy types from them and keeps the one with the lower volume-ratio
 * cost; RefitComponents rebuilds a chosen type from an existing proxy's frame. Circle fitting
 * takes a slab of points across an axis estimated from normals, maps it to 2D and refines center
 * and radius with CircleLMOptimizer. The resize methods mark edited components handled and call
 * DeformPropagate, which walks meta components greedily by counts of updated contacts and clears
 * all handled and updated flags when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Tao;
using Tao.Platform.Windows;
using Tao.OpenGl;
using Emgu.CV;
using Jitter.LinearMath;
using Emgu;
using Emgu.CV.Structure;
using System.Windows.Forms;
using MyGeometry;
using System.Linq;
using System.Xml.Serialization;
using Emgu.CV.Util;
using HeuristicLab.Analysis;
using HeuristicLab.Data;
using Accord.Statistics.Analysis;


namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {   
        /// <summary>
        /// 加载矩阵命令方式展示组成结点的依赖关系
        /// </summary>
        private void DrawComponentGraphFlat()
        {
            // Lighting is switched off so glColor3ub sets the displayed color directly; it is
            // switched back on at the end, so lighting is enabled afterwards whatever its earlier
            // state.
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(255, 0, 0);
            Gl.glPointSize(10.0f);
            Gl.glBegin(Gl.GL_POINTS);

            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                Gl.glVertex3d(node.pos.x, node.pos.y, node.pos.z);
            }

            Gl.glEnd();

            // Point size and line width are global GL state, so they are set back to 1 once the
            // points and lines are drawn.
            Gl.glPointSize(1.0f);
            Gl.glLineWidth(2.0f);

            Gl.glColor3ub(255, 255, 0);
            Gl.glBegin(Gl.GL_LINES);

            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                Gl.glVertex3d(edge.start.pos.x, edge.start.pos.y, edge.start.pos.z);
                Gl.glVertex3d(edge.end.pos.x, edge.end.pos.y, edge.end.pos.z);
            }

            Gl.glEnd();
            Gl.glLineWidth(1.0f);

            Gl.glEnable(Gl.GL_LIGHTING);
        }
        /// <summary>
        /// Draws nodes as small lime spheres and each edge as a gold arrow of fixed length from its
        /// start node toward its end node; an edge whose directional flag is false gets a second
        /// arrow from the end back toward the start. An arrow spans 0.3 units, so it reaches the
        /// other node only when the nodes happen to be that far apart.
        /// </summary>
        private void DrawComponentGraph()
        {
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                RenderSolidSphere(node.pos, 0.002, Color.Lime);
            }

            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                Render3dArrow(edge.start.pos, (edge.end.pos - edge.start.pos).Normalize(), Color.Gold);
                if (!edge.directional)
                {
                    Render3dArrow(edge.end.pos, (edge.start.pos - edge.end.pos).Normalize(), Color.Gold);
                }
            }
        }
        /// <summary>
        /// Draws a sky-blue sphere of radius 0.018 at p, a shaft of radius 0.009 and length 0.2
        /// along dir, and a cone of base radius 0.018 and height 0.1 starting at the shaft's end.
        /// The tip offset scales with the length of dir, which is why callers pass normalized
        /// vectors.
        /// </summary>
        private void Render3dArrow(Vector3d p, Vector3d dir, Color c)
        {
            double arrow_length = 0.2;
            double arrow_height = arrow_length / 2;
            Vector3d tip = p + dir * arrow_length;
            double radius = 0.009;
            double radius2 = radius * 2;
            // gluCylinder builds along local +z, so each part is rotated by the angle between +z
            // and dir, in degrees as glRotated expects; the axis (-dir.y, dir.x, 0) used below is
            // +z crossed with dir. Example: dir (1,0,0) gives 90 degrees about (0,1,0), which
            // turns +z onto +x.
            double angle = Math.Acos(dir.z / dir.Length()) * 180 / Math.PI;
            // A quadric is created here and deleted at the end of every call, so each arrow
            // allocates and frees its own GLU object.
            Glu.GLUquadric glu = Glu.gluNewQuadric();

            //接头颜色
            Color c2 = Color.SkyBlue;
            Gl.glColor3ub(c2.R, c2.G, c2.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(glu, radius2, 40, 40);
            Gl.glPopMatrix();

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            Glu.gluCylinder(glu, radius, radius, arrow_length, 40, 40);
            Gl.glPopMatrix();

            Gl.glPushMatrix();
            Gl.glTranslated(tip.x, tip.y, tip.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            Glu.gluCylinder(glu, radius2, 0.0001, arrow_height, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(glu);
        }
        /// <summary>
        /// Draws one sphere at p with its own quadric; the push/pop pair keeps the translation from
        /// affecting later draws.
        /// </summary>
        private void RenderSolidSphere(Vector3d p, double radius, Color c)
        {
            Glu.GLUquadric glu = Glu.gluNewQuadric();
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(p.x, p.y, p.z);
            Glu.gluSphere(glu, radius, 30, 30);
            Gl.glPopMatrix();
            Glu.gluDeleteQuadric(glu);
        }

        /// <summary>
        /// Plots the center of each contact slot of every node in spatialgraphs[graphindex] as a
        /// 5-pixel point; graphindex must be a valid index whenever spatialgraphs is set.
        /// </summary>
        private void DrawSlotsCenters(int graphindex)
        {
            if (spatialgraphs == null) return;

            // A new Random is made on each call, seeded from the clock by default, so slot colors
            // change between redraws; Next(0, 255) yields 0 to 254 per channel.
            Random rand = new Random();

            Gl.glPointSize(5.0f);
            Gl.glBegin(Gl.GL_POINTS);
            ComponentGraph graph = spatialgraphs[graphindex];
            foreach (ComponentGraphNode node in graph.nodes)
            {
                foreach (Slot contactslot in node.contactSlots)
                {
                    Color c0 = Color.FromArgb(rand.Next(0, 255), rand.Next(0, 255), rand.Next(0, 255));
                    Gl.glColor3ub(c0.R, c0.G, c0.B);
                    Gl.glVertex3d(contactslot.center.x, contactslot.center.y, contactslot.center.z);
                }
            }
            Gl.glEnd();
        }



        /// <summary>
        /// Grouping components
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public MeshComponent GroupComponents(List<MeshComponent> components)
        {
            // An empty list returns null and leaves meshComponents and the selection untouched.
            if (components.Count < 1) return null;

            // Merge the components
            MeshComponent new_component = MergeComponents(components);

            // Remove small components
            foreach (MeshComponent small_comp in components)
            {
                // The originals are removed only after MergeComponents has used them; the merged
                // component then takes their place in meshComponents and becomes the only selected
                // component.
                meshComponents.Remove(small_comp);
            }

            meshComponents.Add(new_component);

            //Change the selected components
            selectedMeshComponents.Clear();
            selectedMeshComponents.Add(new_component);

            //assign mesh compnent index
            AssignMeshComponnetIndex(meshComponents);
            return new_component;
        }

        /// <summary>
        /// Opens a FormInput dialog bound to a ComponentSaveOptions instance and, only when the
        /// user confirms with OK, writes the entered ComponentName to every component in the list.
        /// Cancelling changes nothing, and an empty list opens no dialog.
        /// </summary>
        public void TagComponents(List<MeshComponent> components)
        {
            if (components.Count < 1) return;

            ComponentSaveOptions save_option = new ComponentSaveOptions();
            FormInput saveFileForm = new FormInput(save_option);
            if (saveFileForm.ShowDialog() == DialogResult.OK)
            {
                foreach (MeshComponent comp in components)
                {
                    comp.name = save_option.ComponentName;
                }

            }
        }

        /// <summary>
        /// Marks each selected component as touching the ground; for meta components this flag
        /// makes DeformPropagate call DeformMetaContacts and makes that method add anchor points at
        /// the ground height.
        /// </summary>
        public void TagGroundTouching()
        {
            foreach (MeshComponent comp in selectedMeshComponents)
            {
                comp.isgroundcontact = true;
            }
        }

        /// <summary>
        ///approximate the whole component using a cylindrical proxy
        /// </summary>
        public void FitComponents()
        {
            // Does nothing while meshComponents is null; otherwise each component with at least
            // three PCA components gets a new proxy, and the display flags at the end are set even
            // if no component received one.
            if (meshComponents == null) return;

            foreach (MeshComponent mcom in meshComponents)
            {
                Mesh mesh = mcom.mesh;
                int vertexNum = mesh.VertexCount;
                // Vertices are copied from the flat VertexPos array, three doubles per vertex,
                // into an N×3 matrix for PCA while their mean is accumulated.
                Double[,] matrixData = new Double[vertexNum, 3];
                int index = 0;
                double xaverage = 0, yaverage = 0, zaverage = 0;
                for (int i = 0, k = 0; i < vertexNum; i++, k += 3)
                {
                    matrixData[index, 0] = mesh.VertexPos[k];
                    matrixData[index, 1] = mesh.VertexPos[k + 1];
                    matrixData[index, 2] = mesh.VertexPos[k + 2];
                    xaverage += matrixData[index, 0];
                    yaverage += matrixData[index, 1];
                    zaverage += matrixData[index, 2];
                    index++;
                }
                xaverage /= vertexNum; yaverage /= vertexNum; zaverage /= vertexNum;
                Vector3d center = new Vector3d(xaverage, yaverage, zaverage);
                //利用库函数实现主向量计算，pca分解提供的特征向量就是主方向
                var pca = new PrincipalComponentAnalysis(matrixData, AnalysisMethod.Center);
                // With AnalysisMethod.Center the data are mean-centered before decomposition, so
                // the projections returned by Transform below are offsets from the vertex mean
                // along each principal axis.
                pca.Compute();

                // When PCA yields fewer than three components this component is skipped and keeps
                // whatever proxy it had.
                if (pca.Components.Count >= 3)
                {
                    // The three eigenvectors, in the order the PCA returns them, become the proxy
                    // axes; each is read from offset 0 of its eigenvector array and normalized.
                    Vector3d[] axes = new Vector3d[] { new Vector3d(pca.Components[0].Eigenvector, 0).Normalize(),
                                                       new Vector3d(pca.Components[1].Eigenvector, 0).Normalize(),
                                                       new Vector3d(pca.Components[2].Eigenvector, 0).Normalize()};

                    // Each row of transformTest is one vertex expressed in the PCA basis, relative
                    // to the mean.
                    var transformTest = pca.Transform(matrixData, 3);

                    //calculate bounding box
                    double minX = double.MinValue, minY = double.MinValue, minZ = double.MinValue, maxX = double.MaxValue, maxY = double.MaxValue, maxZ = double.MaxValue;
                    {
                        // The min variables start at double.MinValue and take any larger value,
                        // and the max variables start at double.MaxValue and take any smaller
                        // value, so after the loop minX holds the largest projected x and maxX the
                        // smallest; y and z work the same way.
                        int j = 0;
                        for (int i = 0; i < vertexNum; i++)
                        {
                            if (minX < transformTest[j, 0]) minX = transformTest[j, 0];
                            if (maxX > transformTest[j, 0]) maxX = transformTest[j, 0];
                            if (minY < transformTest[j, 1]) minY = transformTest[j, 1];
                            if (maxY > transformTest[j, 1]) maxY = transformTest[j, 1];
                            if (minZ < transformTest[j, 2]) minZ = transformTest[j, 2];
                            if (maxZ > transformTest[j, 2]) maxZ = transformTest[j, 2];
                            j++;
                        }
                    }

                    // Midpoint and half-width of each projected range; because minX holds the
                    // maximum, each Shift value is positive. Example: projected x from -1 to 3
                    // gives centerX 1 and ShiftAlongX 2, and center is then moved from the vertex
                    // mean by 1 along axes[0].
                    double centerX = (minX + maxX) / 2;
                    double ShiftAlongX = (minX - maxX) / 2;
                    double centerY = (minY + maxY) / 2;
                    double ShiftAlongY = (minY - maxY) / 2;
                    double centerZ = (minZ + maxZ) / 2;
                    double ShiftAlongZ = (minZ - maxZ) / 2;

                    //deduce the center with building axis    两个参数是基底坐标下的偏移
                    center = center + axes[0] * centerX + axes[1] * centerY + axes[2] * centerZ;

                    // scale carries half-extents along axes[0], axes[1] and axes[2], so a full
                    // side of the box is twice each entry.
                    Vector3d scale = new Vector3d(ShiftAlongX, ShiftAlongY, ShiftAlongZ);

                    // FitCylinder runs first and reads the axes before FitCuboid may negate
                    // axes[2] in this same array; the mesh volume cached by the first call is
                    // reused by the second.
                    PolyProxy cylindricalProxy = FitCylinder(mesh, center, scale, axes);

                    // Both costs are 1 minus mesh volume over proxy volume, so the proxy that
                    // encloses less empty space wins; on a tie the cuboid is kept.
                    PolyProxy cuboidProxy = FitCuboid(mesh, center, scale, axes);

                    /// We should go through each component to find which proxy is the best suited
                    mcom.proxy = cylindricalProxy.fittingcost < cuboidProxy.fittingcost ? cylindricalProxy : cuboidProxy;
                }
            }

            // Set after the loop even if some components were skipped.
            proxyFitted = true;
            ShowComponentProxy = true;
        }


        /// <summary>
        /// Rebuilds the proxy of each selected component that already has one of a different type,
        /// reusing its center, scale and frame axes, then repaints. Components without a proxy or
        /// already of the requested type are left as they are, and the GC case works from the mesh
        /// alone.
        /// </summary>
        public void RefitComponents(ProxyType type)
        {
            if (selectedMeshComponents.Count < 1) return;

            foreach (MeshComponent mcom in selectedMeshComponents)
            {
                PolyProxy proxy = mcom.proxy;
                if (proxy != null && proxy.type != type)
                {
                    Vector3d center = proxy.center.pos;
                    Vector3d scale = proxy.scale;
                    CoordinateFrame frame = proxy.frame;
                    // A new array is built from the frame; FitCuboid may replace axes[2] in this
                    // array, which leaves the frame's own fields untouched.
                    Vector3d[] axes = new Vector3d[] { frame.x, frame.y, frame.z };
                    switch (type)
                    {
                        case ProxyType.CYLINDER:
                            mcom.proxy = FitCylinder(mcom.mesh, center, scale, axes);
                            break;
                        case ProxyType.CUBOID:
                            mcom.proxy = FitCuboid(mcom.mesh, center, scale, axes);
                            break;
                        case ProxyType.GC:
                            PolyProxy pProxy2 = FitGeneralizedCylinder(mcom.mesh);
                            mcom.proxy = pProxy2; break;
                        default: break;
                    }
                }
            }
            this.Refresh();
        }

        /// <summary>
        /// Tries each of the three axes as the cylinder's length direction, with half-height
        /// scale[i] and radius equal to the larger of the other two half-extents, and keeps the
        /// axis whose cost 1 - mesh volume / cylinder volume is least.
        /// </summary>
        public PolyProxy FitCylinder(Mesh mesh, Vector3d center, Vector3d scale, Vector3d[] axes)
        {
            //if the component None-water-tight, a ConvexHull will be created to approximate volume
            ConvexHull convexhull;
            // A volume of 0 is taken as not yet known; the convex hull's volume is stored on the
            // mesh, so a later fit on the same mesh skips this step.
            if (mesh.vol == 0)
            {
                convexhull = new ConvexHull(mesh);
                mesh.vol = convexhull.Volume;
            }

            // Example: scale (1,1,2) and mesh.vol 12. Axis 0 or 1: radius 2, volume 4π·2 ≈ 25.1,
            // cost ≈ 0.52; axis 2: radius 1, volume π·4 ≈ 12.6, cost ≈ 0.045, so axis 2 wins. The
            // large starting cost lets the first axis set the initial choice.
            int largest_axis = 0;
            double least_cost = 100000000.0;
            double cylinder_hr = 0, cylinder_cr = 0;
            for (int i = 0; i < 3; i++)
            {
                int i2 = (i + 1) % 3, i3 = (i + 2) % 3;
                double horizontal_scale = Math.Max(scale[i2], scale[i3]);
                double cylinder_vol = horizontal_scale * horizontal_scale * Math.PI * (scale[i] * 2);
                double cost = 1 - mesh.vol / cylinder_vol;
                if (least_cost > cost)
                {
                    least_cost = cost;
                    largest_axis = i;
                    cylinder_hr = horizontal_scale;
                    cylinder_cr = scale[i];
                }
            }

            // The template from CreateCylinder(16) is scaled by cylinder_hr in x and y and by
            // cylinder_cr in z, rotated from +z onto the chosen axis, and moved to center through
            // the combined matrix T * R * S.
            PolyProxy pCylinder = PolyProxy.CreateCylinder(16);

            Matrix4d T = Matrix4d.TranslationMatrix(center);
            //Scale
            Matrix4d S = Matrix4d.ScalingMatrix(cylinder_hr, cylinder_hr, cylinder_cr);

            //Rotation, 
            Matrix4d R = Matrix4d.IdentityMatrix();

            Vector3d goal = new Vector3d(0, 0, 1);
            // The rotation axis is +z crossed with the chosen axis, and the angle is the arccos of
            // their dot product, which relies on the axes being unit length as FitComponents makes
            // them. If normalizing the cross product yields NaN, as a zero-length cross product
            // from an axis parallel to z would, R stays the identity.
            Vector3d temp = goal.Cross(axes[largest_axis]).Normalize();
            if (!double.IsNaN(temp.x))
            {
                double angle = Math.Acos(goal.Dot(axes[largest_axis]));
                R = Matrix4d.RotationMatrix(temp, angle);
            }
            pCylinder.Transform(T * R * S);
            pCylinder.Update3DPos();
            // Add the frame information, in order to allow deformation
            pCylinder.frame = new CoordinateFrame(center, axes[0], axes[1], axes[2]);
            // The frame keeps all three axes and scale keeps the box half-extents rather than the
            // cylinder's sizes, so RefitComponents can rebuild another proxy type from them;
            // cylindricalScale holds the sizes actually used.
            pCylinder.scale = scale;
            pCylinder.fittingcost = least_cost;
            pCylinder.type = ProxyType.CYLINDER;
            pCylinder.cylindicalAxis = axes[largest_axis];//圆柱半径和方向
            pCylinder.cylindicalRadius = cylinder_hr;
            pCylinder.cylindicalScale = new Vector3d(cylinder_hr, cylinder_hr, cylinder_cr);

            return pCylinder;
        }
        /// <summary>
        /// Builds an oriented box with half-extents scale along the three axes; its cost is 1 minus
        /// mesh volume over box volume 8·sx·sy·sz, since scale holds half sizes. Example: scale
        /// (1,1,1) and mesh.vol 6 give box volume 8 and cost 0.25.
        /// </summary>
        public PolyProxy FitCuboid(Mesh mesh, Vector3d center, Vector3d scale, Vector3d[] axes)
        {
            //if the component None-water-tight, a ConvexHull will be created to approximate volume
            ConvexHull convexhull;
            if (mesh.vol == 0)
            {
                convexhull = new ConvexHull(mesh);
                mesh.vol = convexhull.Volume;
            }

            double volume = scale.x * scale.y * scale.z * 8;
            double least_cost = 1 - mesh.vol / volume;

            // If the three axes form a left-handed set, axes[2] is negated so the matrix below is
            // a rotation and not a mirror; this writes into the caller's array.
            if (axes[2].Dot(axes[0].Cross(axes[1])) < 0)
            {
                axes[2] = (new Vector3d() - axes[2]).Normalize();
            }

            PolyProxy pCuboid = PolyProxy.CreateCuboid(center, scale);
            // The axes form the rotation part of m2, m2[3,3] is set to 1 to complete the
            // homogeneous matrix, and Transform receives center along with the matrix.
            Matrix3d m = new Matrix3d(axes[0], axes[1], axes[2]);
            Matrix4d m2 = new Matrix4d(m);
            m2[3, 3] = 1;
            pCuboid.Transform(m2, center);
            pCuboid.Update3DPos();
            // Add the frame information, in order to allow deformation
            pCuboid.frame = new CoordinateFrame(center, axes[0], axes[1], axes[2]);
            pCuboid.scale = scale;
            pCuboid.fittingcost = least_cost;
            pCuboid.type = ProxyType.CUBOID;
            return pCuboid;
        }

        //tube fitting for the input component
        //procedures are as follows: sample -> debug select -> construct pos and orientation space -> fit circle 3d -> other two calc radius and centers
        public Circle3D GetBestFit3DCircle(List<Vector3d> pos, List<Vector3d> nor)
        {
            // Estimates the tube axis as the smallest eigenvector of the summed outer products of
            // the normals, the direction least aligned with them. It then repeatedly takes the
            // slab of points within 0.02 of the plane through the point mean perpendicular to that
            // axis and re-estimates the axis from that slab's normals. pos and nor are parallel
            // lists, and the method returns null when no slab ever has more than three points.
            int N = pos.Count; //the input arg pos and nor has just been filtered from the below fitting 3dcircle procedure
            Vector3d center_approx;
            {
                center_approx = new Vector3d();
                for (int i = 0; i < N; i++) center_approx += pos[i];
                center_approx /= N;
            }

            Matrix3d nor_mat = new Matrix3d();
            for (int i = 0; i < N; i++) nor_mat += nor[i].OuterCross(nor[i]);

            Vector3d eig = nor_mat.SmallestEigenVector();
            Vector3d z_dir = eig.Normalize();

            //Create outer polygon
            List<Vector3d> subpos = null;
            // Four passes in which center_approx stays fixed and only z_dir changes; subpos keeps
            // the last slab with more than three points, so a later sparse slab does not discard
            // an earlier usable one.
            for (int cnt = 0; cnt < 4; cnt++)
            {
                nor_mat = new Matrix3d();
                List<Vector3d> neighbors = new List<Vector3d>();

                for (int i = 0; i < N; i++)
                {
                    double dist = Math.Abs((pos[i] - center_approx).Dot(z_dir));
                    if (dist < 0.02)
                    {
                        nor_mat += nor[i].OuterCross(nor[i]);
                        neighbors.Add(pos[i]);
                    }
                }

                if (neighbors.Count > 3)
                {
                    eig = nor_mat.SmallestEigenVector();
                    z_dir = eig.Normalize();
                    subpos = neighbors;
                }
            }

            if (subpos != null)
            {
                //Fit a plane
                List<double> data = new List<double>();
                foreach (Vector3d p in subpos) data.AddRange(p.ToArray());
                Vector3d stdXAxis, center;
                // A least-squares plane through the slab gives a center that replaces the point
                // mean as the origin of the local frame.
                LSFittingPackage.OrthogonalPlaneFit3(subpos.Count, data.ToArray(), out stdXAxis, out center);

                center_approx = center;

                //Create local coordinate
                z_dir = z_dir.Normalize();
                // x_dir is perpendicular to z_dir within the world xy-plane; when z_dir lies along
                // world z that vector is zero, so (0,1,0) is used instead.
                Vector3d x_dir = new Vector3d(z_dir.y, -z_dir.x, 0.0).Normalize();
                if (z_dir.x == 0 && z_dir.y == 0)
                {
                    x_dir = new Vector3d(0, 1, 0);
                }
                Vector3d y_dir = x_dir.Cross(z_dir).Normalize();

                // The code takes the x and y of each product with this matrix as in-plane
                // coordinates and drops the component along z_dir.
                Matrix3d matNorm2World = new Matrix3d(y_dir, x_dir, z_dir);

                //Transform to local coordinate
                List<double> data2D = new List<double>();
                foreach (Vector3d p in subpos)
                {
                    Vector3d p2 = matNorm2World * (p - center_approx);
                    data2D.Add(p2.x);
                    data2D.Add(p2.y);
                }

                //Fit circle in local coordinates using NLSF
                //Finding the 2D center
                Vector2d center_local = new Vector2d(0, 0);

                double aveSampleDist = 0;  // the average distance between the sampled point and the centroid

                int tempIndex = 0;
                // The optimizer's starting guess is the 2D centroid plus the mean distance of the
                // samples from it. Example: samples (1,0), (0,1), (-1,0), (0,-1) give center (0,0)
                // and radius 1.
                for (int i = 0; i < data2D.Count / 2; i++, tempIndex += 2)
                {
                    center_local.x += data2D[tempIndex];
                    center_local.y += data2D[tempIndex + 1];
                }
                // data2D.Count / 2 is the integer sample count, since each sample contributes two
                // values.
                center_local.x /= data2D.Count / 2;
                center_local.y /= data2D.Count / 2;


                int tempIndex2 = 0;
                for (int i = 0; i < data2D.Count / 2; i++, tempIndex2 += 2)
                {
                    Vector2d sample = new Vector2d(data2D[tempIndex2], data2D[tempIndex2 + 1]);
                    double tempcalc = (sample - center_local).Length();
                    aveSampleDist += tempcalc;
                }
                aveSampleDist /= data2D.Count / 2;

                // The unrefined guess is mapped back to world space and kept in prevFitCircle
                // before optimization.
                Vector3d initialAxis = matNorm2World.Inverse() * new Vector3d(center_local.x, center_local.y, 0) + center_approx;
                prevFitCircle = new Circle3D(initialAxis, z_dir, aveSampleDist);

                CircleLMOptimizer opt = new CircleLMOptimizer();
                // The optimizer starts from [cx, cy, r] with the flattened 2D samples and returns
                // refined values in the same order.
                opt.Init(new double[] { center_local.x, center_local.y, aveSampleDist }, data2D.ToArray());
                double[] result = opt.LMOptimize();
                center_local = new Vector2d(result[0], result[1]);
                aveSampleDist = result[2];
                // samplepoints keeps the slab that was used for the fit.
                samplepoints = subpos;
                //Transform back
                Vector3d axis = matNorm2World.Inverse() * new Vector3d(center_local.x, center_local.y, 0) + center_approx;
                // The refined 2D center is mapped back through the inverse matrix and the plane
                // center; the circle's normal is z_dir and its radius is the refined r.
                Circle3D res = new Circle3D(axis, z_dir, aveSampleDist);

                return res;
            }

            return null;
        }//fitted 3d-circle

        /// <summary>
        /// Collects every vertex of the selected components whose screen projection falls inside
        /// the rectangle dragged between mouseDownPosition and currMousePosition, with its normal,
        /// and stores the fitted circle, or null, in currFitCircle.
        /// </summary>
        public void Fit3DCircle2SelectedPoints()
        {
            if (selectedMeshComponents.Count < 1) return;

            // Min and Max order the corners, so a drag in any direction gives a rectangle of
            // positive size.
            Vector2d startPos = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d size = Vector2d.Max(mouseDownPosition, currMousePosition) - startPos;
            Rectangle myScreen = new System.Drawing.Rectangle((int)startPos.x, (int)startPos.y, (int)size.x, (int)size.y);
            Rectangle full_screen = new Rectangle(0, 0, this.Width, this.Height);
            // ObtainGLProjector is called before glProjector is read, so the projection uses the
            // projector it sets up.
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;

            List<Vector3d> subpos = new List<Vector3d>();
            List<Vector3d> subnor = new List<Vector3d>();

            // With ignoreDepth true the depth comparison below is skipped, so hidden vertices
            // inside the rectangle are taken too; depthTol matters only when ignoreDepth is false.
            bool ignoreDepth = true;
            double depthTol = depthTolerance;
            //variable for the given component compute the 3dcircle
            foreach (MeshComponent comp in selectedMeshComponents)
            {
                for (int i = 0; i < comp.mesh.VertexCount; i++)
                {
                    Vector3d pt = new Vector3d(comp.mesh.VertexPos, i * 3);
                    Vector3d projpt = projector.Project(pt);
                    // Vertices projecting outside the viewport are skipped before the rectangle
                    // test.
                    if (full_screen.Contains((int)(projpt.x), (int)(projpt.y)))
                    {
                        bool inside = myScreen.Contains((int)(projpt.x), (int)(projpt.y));
                        inside &= (ignoreDepth ? true : projector.GetDepthValue((int)(projpt.x), (int)(projpt.y)) - projpt.z >= depthTol);
                        if (inside)
                        {
                            subpos.Add(pt);

                            //Record normals
                            Vector3d nor = new Vector3d(comp.mesh.VertexNormal, i * 3);
                            subnor.Add(nor);
                        }
                    }
                }
            }

            // currFitCircle is overwritten on every call, with null when no slab had enough
            // points.
            currFitCircle = GetBestFit3DCircle(subpos, subnor);
        }

        /// <summary>
        /// Repeats the circle fit once per vertex, using that vertex as the slab origin and leaving
        /// it out of its own neighbor set, and stores every fitted circle in tmp_circles. Each
        /// vertex scans all the others in four passes, so work grows with the square of the vertex
        /// count.
        /// </summary>
        public PolyProxy FitGeneralizedCylinder(Mesh mesh)
        {
            double[] vertexPos = mesh.VertexPos;
            double[] vertexNormal = mesh.VertexNormal;
            int vertexNum = mesh.VertexCount;

            List<Circle3D> circles = new List<Circle3D>();
            for (int cnt_vertex = 0; cnt_vertex < vertexNum; cnt_vertex++)
            {

                Vector3d center = new Vector3d(vertexPos, cnt_vertex * 3);
                // The first slab normal is (n.y, -n.x, 0), perpendicular to the vertex normal in
                // the xy-plane and not normalized, so the first pass measures distances scaled by
                // its length. A normal along world z makes it zero, every other vertex then passes
                // the 0.02 test, and the first slab is the whole mesh.
                Vector3d vertexN = new Vector3d(vertexNormal, cnt_vertex * 3);
                //vertexN是单位化下的
                Vector3d z_axis = new Vector3d(vertexN.y, -vertexN.x, 0.0);

                //Create outer polygon
                List<Vector3d> subpos = null;
                // The same four-pass slab refinement as GetBestFit3DCircle, but centered on the
                // current vertex instead of a fixed mean.
                for (int cnt = 0; cnt < 4; cnt++)
                {
                    Matrix3d cov = new Matrix3d();
                    List<Vector3d> neighbors = new List<Vector3d>();

                    for (int cnt2 = 0; cnt2 < vertexNum; cnt2++)
                    {
                        if (cnt2 != cnt_vertex)
                        {
                            Vector3d point = new Vector3d(vertexPos, cnt2 * 3);
                            double dist = Math.Abs((point - center).Dot(z_axis));
                            if (dist < 0.02)
                            {
                                Vector3d nor = new Vector3d(vertexNormal, cnt2 * 3);
                                cov += nor.OuterCross(nor);
                                neighbors.Add(point);
                            }
                        }
                    }

                    //compute 3x3 matrix just for smallest eigen
                    if (neighbors.Count > 3)
                    {
                        Vector3d eig = cov.SmallestEigenVector();
                        z_axis = eig.Normalize();
                        subpos = neighbors;
                    }
                }

                // A vertex whose slab never exceeded three points adds no circle, so circles can
                // be shorter than the vertex count.
                if (subpos != null)
                {
                    //Create local coordinate
                    z_axis = z_axis.Normalize();
                    Vector3d x_axis = new Vector3d(z_axis.y, -z_axis.x, 0.0).Normalize();
                    if (z_axis.x == 0 && z_axis.y == 0)
                    {
                        x_axis = new Vector3d(0, 1, 0);
                    }
                    Vector3d y_axis = x_axis.Cross(z_axis);

                    // Here the vertex itself is the local origin; no plane fit moves it.
                    Matrix3d M = new Matrix3d(y_axis, x_axis, z_axis);

                    //Transform to local coordinate
                    List<double> data2D = new List<double>();
                    foreach (Vector3d p in subpos)
                    {
                        Vector3d p2 = M * (p - center);
                        data2D.Add(p2.x);
                        data2D.Add(p2.y);
                    }

                    //Fit circle in local coordinates using NLSF
                    //Finding the 2D center
                    Vector2d center_local = new Vector2d(0, 0);

                    double aveSampleDist = 0;
                    int tempIndex = 0;
                    for (int i = 0; i < data2D.Count / 2; i++, tempIndex += 2)
                    {
                        center_local.x += data2D[tempIndex];
                        center_local.y += data2D[tempIndex + 1];
                    }
                    center_local.x /= data2D.Count / 2;
                    center_local.y /= data2D.Count / 2;

                    int tempIndex2 = 0;
                    for (int i = 0; i < data2D.Count / 2; i++, tempIndex2 += 2)
                    {
                        Vector2d sample = new Vector2d(data2D[tempIndex2], data2D[tempIndex2 + 1]);
                        double tempcalc = (sample - center_local).Length();
                        aveSampleDist += tempcalc;
                    }
                    aveSampleDist /= data2D.Count / 2;


                    // The same centroid and mean-distance start and optimizer refinement as in
                    // GetBestFit3DCircle.
                    CircleLMOptimizer opt = new CircleLMOptimizer();
                    opt.Init(new double[] { center_local.x, center_local.y, aveSampleDist }, data2D.ToArray());
                    double[] result = opt.LMOptimize();
                    center_local = new Vector2d(result[0], result[1]);
                    aveSampleDist = result[2];

                    //Transform back
                    Vector3d axis = M.Inverse() * new Vector3d(center_local.x, center_local.y, 0) + center;
                    Circle3D res = new Circle3D(axis, z_axis, aveSampleDist);
                    circles.Add(res);
                }
            }
            // tmp_circles is replaced with this run's circles.
            tmp_circles = circles;

            return null;
        }

        /// <summary>
        /// Proxy is fitted before this function is called
        /// </summary>
        public void ComputeContacts()
        {
            // Delegates to the current graph; nothing happens when there is none.
            if (currgraph != null)
            {
                currgraph.ComputeContacts();
            }
        }

        /// <summary>
        /// 改变影响约束的重要参数值
        /// </summary>
        public void ChangeComponentHeight(double ratio)
        {
            // Moves each selected component along world y by a distance derived from the stored
            // center height of its bounding box, marks it handled and then propagates the change.
            if (selectedMeshComponents.Count < 1) return;

            foreach (MeshComponent component in selectedMeshComponents)
            {
                double currHeight = component.boundingBox.center.oldpos.y;
                // currHeight * Math.Sign(currHeight) is |currHeight|, so the offset is 2·|h|·ratio
                // and its direction comes from ratio alone. Example: h = -0.5 and ratio 0.1 give a
                // move of +0.1; h = 0 gives no move.
                double factor = currHeight * Math.Sign(currHeight) * ratio * (2);
                Matrix4d trans = Matrix4d.TranslationMatrix(new Vector3d(0, factor, 0));

                // The contacts below are moved by the same matrix, so DeformPropagate works from
                // their new positions.
                component.TransFromOld(trans);

                //Touching points
                if (component.contacts != null)
                {
                    foreach (Contact it in component.contacts)
                    {
                        it.Transform(trans);
                    }
                }

                // handled keeps DeformPropagate from deforming this component again; that method
                // clears the flag when it finishes.
                component.handled = true;
            }
            DeformPropagate();
        }

        /// <summary>
        /// Scales each selected component along world x by ratio, applying the same matrix to mesh,
        /// proxy if present, bounding box and contacts so they stay consistent, then propagates the
        /// change.
        /// </summary>
        public void ChangeComponentWidth(double ratio)
        {
            if (selectedMeshComponents.Count < 1) return;

            foreach (MeshComponent component in selectedMeshComponents)
            {
                Matrix4d ScalingMat = Matrix4d.ScalingMatrix(ratio, 1, 1);

                component.mesh.TransformFromOld(ScalingMat);
                if (component.proxy != null) component.proxy.TransFromOld(ScalingMat);
                component.boundingBox.TransFromOld(ScalingMat);
                //Change contacts
                if (component.contacts != null)
                {
                    foreach (Contact it in component.contacts)
                    {
                        it.Transform(ScalingMat);
                    }
                }
                component.handled = true;
            }

            DeformPropagate();
        }

        /// <summary>
        /// Greedily processes meta components: each round picks the unhandled meta whose unhandled
        /// kids hold the most updated contacts, deforms those kids in the same greedy order, and
        /// marks the meta handled. Because best starts at int.MinValue, a meta with zero updated
        /// contacts is still chosen, so every unhandled meta is visited and the outer loop runs at
        /// most once per meta. Ties go to the earliest in list order.
        /// </summary>
        public void DeformPropagate()
        {
            if (meshComponents == null || metaComponents == null) return;
            while (true)
            {
                int best = int.MinValue;
                MeshComponent bestMeta = null;
                foreach (MeshComponent meta in metaComponents)
                {
                    if (meta.handled) continue;

                    int ncontact = 0;
                    foreach (MeshComponent comp in meta.kids)
                    {
                        if (comp.handled) continue;
                        // Kids without contacts count nothing here and are never chosen for
                        // deformation below.
                        if (comp.contacts == null) continue;

                        int cnt_ = 0;
                        foreach (Contact it in comp.contacts)
                        {
                            if (it.updated) cnt_++;
                        }

                        ncontact += cnt_;
                    }
                    if (ncontact > best) { best = ncontact; bestMeta = meta; }
                }

                // bestMeta is null only once every meta is handled.
                if (bestMeta == null) break;

                //Fix parents
                if (bestMeta.isgroundcontact)
                {
                    // For a ground-touching meta, its kids' not-updated contacts are first moved
                    // by a fit to the updated ones plus ground anchors, before any kid is
                    // deformed.
                    DeformMetaContacts(bestMeta);
                }
                {
                    while (true)
                    {
                        //Select compo with most contacts
                        int best_ = int.MinValue;
                        MeshComponent bestComp = null;
                        foreach (MeshComponent comp in bestMeta.kids)
                        {
                            if (comp.handled) continue;
                            if (comp.contacts == null) continue;

                            int cnt_ = 0;
                            foreach (Contact it in comp.contacts)
                            {
                                if (it.updated) cnt_++;
                            }

                            if (cnt_ > best_) { best_ = cnt_; bestComp = comp; }
                        }

                        if (bestComp == null) break;

                        // Counts are recomputed on every pass, so contacts flagged updated by
                        // earlier deformations affect which kid comes next; marking the kid
                        // handled ends the loop once each kid with contacts has been processed.
                        DeformComponent(bestComp);
                        bestComp.handled = true;
                    }
                    bestMeta.handled = true;
                }
            }

            //Clear the handled flags
            foreach (MeshComponent meta in metaComponents)
            {
                // All handled and updated flags, including those set by the resize methods, are
                // cleared so the next edit starts with no flags set.
                meta.handled = false;
            }

            foreach (MeshComponent comp in meshComponents)
            {
                comp.handled = false;
                if (comp.contacts == null) continue;
                foreach (Contact it in comp.contacts)
                {
                    it.updated = false;
                }
            }
        }

        /// <summary>
        /// A small debug function
        /// </summary>
        /// <param name="meta"></param>
        public void DeformMetaContacts(MeshComponent meta)
        {
            // Splits the kids' contacts into updated ones, whose old and new positions form point
            // pairs, and not-updated ones, which are moved by a transform fitted to those pairs.
            // The branch depends on the pair count and on whether the meta touches the ground;
            // grounded branches add anchors at currgraph.ground_touch_ycoord, so currgraph must be
            // set whenever any pair exists.
            if (meta.kids == null) return;

            List<Vector3d> old = new List<Vector3d>();
            List<Vector3d> deformed = new List<Vector3d>();

            List<Contact> not_updated_Contacts = new List<Contact>();
            foreach (MeshComponent comp in meta.kids)
            {
                if (comp.contacts == null) continue;
                foreach (Contact ct in comp.contacts)
                {
                    if (ct.updated)
                    {
                        old.Add(ct.oldpos);
                        deformed.Add(ct.pos);
                    }
                    else
                    {
                        not_updated_Contacts.Add(ct);
                    }
                }
            }

            // With no pairs nothing is moved; the remaining contacts are only flagged updated.
            if (old.Count < 1)
            {      //接触面列表为空就直接返回
                foreach (Contact ct in not_updated_Contacts)
                {
                    ct.updated = true;
                }
                return;       //reset to update true
            }

            Vector3d scale = new Vector3d(1.0, 1.0, 1.0);
            Matrix4d S = null;
            Matrix4d R = null;
            Matrix4d finalTrans = null;
            double metayPos = currgraph.ground_touch_ycoord;

            if (old.Count < 2)
            {
                // One pair on a meta that is not grounded: a pure translation of old[0] onto
                // deformed[0], built as move to origin, unit scale, move to target. Example: old
                // (1,2,3) and new (1,3,3) shift every other contact by (0,1,0).
                if (!meta.isgroundcontact)
                {
                    Vector3d fix = deformed[0] - old[0];
                    scale = new Vector3d(1, 1, 1);
                    S = Matrix4d.ScalingMatrix(scale.x, scale.y, scale.z);
                    finalTrans = Matrix4d.TranslationMatrix(deformed[0]) * S * Matrix4d.TranslationMatrix(new Vector3d() - old[0]);
                }
                else
                {
                    //Touch to ground
                    old.Add(new Vector3d(old[0].x, metayPos, old[0].z));
                    // One pair on a grounded meta: each point's projection onto the ground height
                    // is added as a second pair, so FindBestTransform gets two pairs.
                    deformed.Add(new Vector3d(deformed[0].x, metayPos, deformed[0].z));

                    FindBestTransform(old, deformed, out S, out R, out finalTrans);
                }
            }
            else if (old.Count == 2 && !meta.isgroundcontact)
            {
                // Two pairs on a meta that is not grounded are fitted directly; two pairs on a
                // grounded meta fall through to the final branch.
                FindBestTransform(old, deformed, out S, out R, out finalTrans);
            }
            else if (old.Count == 3)
            {
                // Three pairs, grounded or not: the deformed point nearest the old centroid is
                // found, and if the angle there between the edges to the other two exceeds 170
                // degrees (cos below about -0.985) the points are near collinear and that pair is
                // dropped, leaving two. Example: deformed (0,0,0), (1,0,0), (-1,0,0) with the old
                // centroid near the origin give cos -1 and drop the first pair.
                Vector3d cold = new Vector3d(), cdeformed = new Vector3d();
                foreach (Vector3d v in old)
                    cold += v;
                foreach (Vector3d v in deformed)
                    cdeformed += v;
                cold /= (double)old.Count;
                cdeformed /= (double)deformed.Count;

                Vector3d move = cdeformed - cold;

                //All edges have the same length...
                double best = double.MaxValue;
                int ind_best = -1;
                for (int i = 0; i < 3; i++)
                {
                    Vector3d p = deformed[i];
                    double dist = (p - cold).Length();
                    if (dist < best)
                    {
                        best = dist;
                        ind_best = i;
                    }
                }

                Vector3d edge0 = deformed[ind_best] - deformed[(ind_best + 2) % 3];
                Vector3d edge1 = deformed[ind_best] - deformed[(ind_best + 1) % 3];
                double cos = edge0.Normalize().Dot(edge1.Normalize());
                double thres = Math.Cos(Math.PI * 17 / 18);

                if (cos < thres)
                {
                    old.RemoveAt(ind_best);
                    deformed.RemoveAt(ind_best);
                }

                FindBestTransform(old, deformed, out S, out R, out finalTrans);
            }
            else
            {
                // Reached with two pairs on a grounded meta or with four or more pairs; when
                // grounded, the ground projections of the first two pairs are added before
                // fitting.
                if (meta.isgroundcontact)
                {
                    old.Add(new Vector3d(old[0].x, metayPos, old[0].z));
                    old.Add(new Vector3d(old[1].x, metayPos, old[1].z));
                    deformed.Add(new Vector3d(deformed[0].x, metayPos, deformed[0].z));
                    deformed.Add(new Vector3d(deformed[1].x, metayPos, deformed[1].z));
                }

                FindBestTransform(old, deformed, out S, out R, out finalTrans);
            }

            //Update the contact information
            foreach (Contact ct in not_updated_Contacts)
            {
                // Only the not-updated contacts are moved, using finalTrans from whichever branch
                // ran above.
                ct.Transform(finalTrans);
            }
        }//Meta components are previously separated

    }



}
