/*
 * Fits the current graph's mesh components to contact points that have moved, finds which
 * components rest on the ground, and sorts components into repetition groups and name-based meta
 * components. It also lets the user pose a skeletal human body by dragging its nodes under the
 * mouse. DeformComponent chooses a point set from the number of moved contacts and passes it to
 * FindBestTransform. The resulting matrix Q then moves the component and carries along its unmoved
 * contacts. The ground height it reads is written by FindGroundTouching, and body dragging always
 * recomputes node positions from their stored oldpos, so every drag step is measured from the pose
 * saved before the drag. The remaining methods load a texture, step a physics simulator that is
 * built on first use, and read or write component grouping and face segmentation text files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Tao.Platform.Windows;
using Tao.OpenGl;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// the viewer of the current mesh
    /// </summary>
    public partial class MeshView : SimpleOpenGlControl
    {
        #region EDIT ON COMPONENTS

        /// <summary>
        /// Moves a component so its moved contacts land on their new positions, and returns at once
        /// when contacts is null. Contacts flagged updated supply the point pairs, from oldpos to
        /// pos. The others are not fitted but are moved afterwards by the same matrix, so they stay
        /// attached.
        /// </summary>
        public void DeformComponent(MeshComponent component )
        {

            if (component.contacts == null) return;
            List<Vector3d> srcpts = new List<Vector3d>() {};
            List<Vector3d> tarpts = new List<Vector3d>() {};
            List<Contact> newcontacts = new List<Contact>();
            foreach (Contact c in component.contacts)
            {
                if (c.updated)
                {
                    srcpts.Add(c.oldpos );
                    tarpts.Add(c.pos );
                }
                else newcontacts.Add(c);
            }
            // When no contact has moved, the component stays where it is and every remaining
            // contact is flagged updated, so a later call uses them as source points.
            if (srcpts.Count < 1)
            {
                foreach (Contact c in newcontacts)
                    c.updated = true;
                return;
            };

            
            // Unit scale, so the single-contact floating case below becomes a pure translation.
            Vector3d scale = new Vector3d(1.0, 1.0, 1.0);

            Matrix4d S = null, T = null, Q = null;
            // Written by FindGroundTouching. Grounded components add copies of their contact
            // points at this height, so the fit also maps points at ground level to ground level.
            double tf = currgraph.ground_touch_ycoord; // the height of the ground touching

            switch (srcpts.Count)
            {
                case 1:
                    {
                        
                        // A floating component with one moved contact is only translated: Q =
                        // T(tar) * I * T(-src). For example, a source (1,2,3) and target (1,2.5,3)
                        // move it by (0,0.5,0).
                        if (component.isgroundcontact==false)
                        {
                            Vector3d translate = tarpts[0] - srcpts[0];
                            S = Matrix4d.ScalingMatrix(scale.x,scale.y,scale.z);
                            Q = Matrix4d.TranslationMatrix(tarpts[0]) * S * Matrix4d.TranslationMatrix(new Vector3d() - srcpts[0]);
                        }
                        else
                        {
                            // A grounded component also gets the points straight below its source
                            // and target at ground height, which turns one pair into two and sends
                            // FindBestTransform to its two-point branch. With tf 0, source (0,1,0)
                            // and target (0,1.5,0) give pair vectors of length 1 and 1.5, so the
                            // stretch factor is 1.5.
                            srcpts.Add(new Vector3d(srcpts[0].x, tf, srcpts[0].z));
                            tarpts.Add(new Vector3d(tarpts[0].x, tf, tarpts[0].z));
                            FindBestTransform(srcpts, tarpts, out S, out T, out Q);
                        }
                    }
                    break;
                case 2:
                    // Two moved contacts on a floating component go straight to the two-point fit.
                    if (component.isgroundcontact == false)
                    {
                        FindBestTransform(srcpts, tarpts, out S, out T, out Q);
                    }
                    else
                    {
                        // Ground copies of both pairs make four pairs, which sends
                        // FindBestTransform to its per-axis scaling branch instead of the
                        // two-point one.
                        srcpts.Add(new Vector3d(srcpts[0].x, tf, srcpts[0].z));
                        srcpts.Add(new Vector3d(srcpts[1].x, tf, srcpts[1].z));
                        tarpts.Add(new Vector3d(tarpts[0].x, tf, tarpts[0].z));
                        tarpts.Add(new Vector3d(tarpts[1].x, tf, tarpts[1].z));
                        FindBestTransform(srcpts, tarpts, out S, out T, out Q);
                    }
                    break;
                case 3:
                    {
                        Vector3d center1 = new Vector3d();
                        Vector3d center2 = new Vector3d();
                        foreach (Vector3d v in srcpts)
                        {
                            center1 += v;
                        }
                        foreach (Vector3d v in tarpts)
                        {
                            center2 += v;
                        }
                        center1 /= srcpts.Count;
                        center2 /= tarpts.Count;
                        Vector3d translate = center2 - center1;

                        // Picks the target point nearest the source centroid, then measures the
                        // angle at that point between the other two targets.
                        int removeIdx = -1;
                        double mindist = Double.MaxValue;
                        for (int i = 0; i < 3; i++)
                        {
                            Vector3d tarpt = tarpts[i];
                            Vector3d v = tarpt - center1;
                            double dist = v.Length();
                            if (dist < mindist)
                            {
                                mindist = dist;
                                removeIdx = i;
                            }
                        }
                        // (removeIdx+2)%3 and (removeIdx+1)%3 are the two other indices of the
                        // three points.
                        Vector3d v1 = tarpts[removeIdx] - tarpts[(removeIdx + 2) % 3];
                        Vector3d v2 = tarpts[removeIdx] - tarpts[(removeIdx + 1) % 3];
                        double dp = (v1.Normalize()).Dot(v2.Normalize());
                        // This threshold is the cosine of 170 degrees, about -0.985. An angle
                        // above it means the targets are nearly collinear with the chosen point in
                        // the middle, so that pair is dropped and the two-point fit runs;
                        // otherwise all three pairs go to the per-axis branch. For example,
                        // targets (0,0,0),(1,0,0),(2,0,0), with the middle one nearest, give
                        // v1=(1,0,0), v2=(-1,0,0) and dp=-1, so the middle pair is removed.
                        double th = Math.Cos(Math.PI * 170 / 180);
                        if (dp < th)
                        {
                            srcpts.RemoveAt(removeIdx);
                            tarpts.RemoveAt(removeIdx);
                        }
                        FindBestTransform(srcpts, tarpts, out S, out T, out Q);
                    }
                    break;
                default:
                    {
                        // Four or more moved contacts: a grounded component adds ground copies of
                        // only the first two pairs. With either path the count is at least four,
                        // so the per-axis branch runs.
                        if (component.isgroundcontact == true)
                        {
                            srcpts.Add(new Vector3d(srcpts[0].x, tf, srcpts[0].z));
                            srcpts.Add(new Vector3d(srcpts[1].x, tf, srcpts[1].z));
                            tarpts.Add(new Vector3d(tarpts[0].x, tf, tarpts[0].z));
                            tarpts.Add(new Vector3d(tarpts[1].x, tf, tarpts[1].z));
                        }
                        FindBestTransform(srcpts, tarpts, out S, out T, out Q);
                    }
                    break;
            }

            // Q maps old positions to new ones. The contacts that were not fitted get the same Q,
            // so they move with the component.
            component.TransFromOld(Q);

            foreach (Contact c in newcontacts)
            {
                c.Transform(Q);
            }
        }

        /// <summary>
        /// Fits srcpts onto tarpts and returns the full matrix as Q, its scale part as S and a pure
        /// translation as T; DeformComponent uses only Q. Exactly two pairs take a
        /// stretch-and-rotate fit about the pair midpoints. Any other count takes a per-axis scale
        /// about the centroids, with no rotation. tarpts is read at every index of srcpts.
        /// </summary>
        public  void FindBestTransform(List<Vector3d> srcpts, List<Vector3d> tarpts, out Matrix4d S, out Matrix4d T, out Matrix4d Q)
        {
            int cnt= srcpts.Count;
            if(cnt==2)
            {
                // The pair midpoints act as pivots, and the source midpoint ends up on the target
                // midpoint.
                Vector3d context_cen1 = (srcpts[0] + srcpts[1])/2.0;
                Vector3d context_cen2 = (tarpts[0] + tarpts[1])/2.0;

                Vector3d srcv = srcpts[1]-srcpts [0];
                Vector3d tarv = tarpts[1]-tarpts [0];
                // Flipping srcv when it points away from tarv keeps the angle between them at 90
                // degrees or less, which bounds the rotation built below.
                if (srcv.Dot(tarv) < 0)
                    srcv = new Vector3d()-srcv;
                // Uniform ratio of the pair lengths: source points 1 apart and target points 2
                // apart give 2.
                double scale_f = tarv.Length()/srcv .Length ();
                S = Matrix4d.ScalingMatrix(1,1,scale_f);
                Vector3d cur_dir = srcv.Normalize();
                // (y, -x, 0) is perpendicular to cur_dir within the xy plane. When srcv has
                // neither an x nor a y part, (1,0,0) is used instead, and the cross product then
                // completes a three-direction frame.
                Vector3d tar_dir = new Vector3d(cur_dir.y, -cur_dir.x, 0.0 );
                tar_dir= tar_dir.Normalize();
                if (srcv.x == 0.0 && srcv.y == 0.0)
                    tar_dir = new Vector3d(1, 0, 0);
                Vector3d tar_third_dir = cur_dir.Cross(tar_dir);
                tar_third_dir = tar_third_dir.Normalize();
                Matrix3d world_m = new Matrix3d(tar_dir, tar_third_dir, cur_dir);

                Matrix4d world_m4 = new Matrix4d(world_m);
                // Sets the homogeneous corner to 1 so the frame works as an affine 4x4 matrix that
                // can be inverted.
                world_m4[3,3]=1.0;

                // S is replaced by the z-axis scaling expressed in the frame whose third direction
                // is cur_dir, which matches the z slot that carries scale_f. The stretch therefore
                // lies in that frame rather than in world axes.
                S = world_m4 * S * world_m4.Inverse();

                Matrix4d R =Matrix4d.IdentityMatrix();
                double p=cur_dir.Normalize().Dot (tarv.Normalize ());
                // A rotation is built only when the directions differ by more than 10 degrees
                // (cosine below about 0.985). It turns about cur_dir × tarv by acos(p); smaller
                // misalignments keep R as identity.
                if(p<Math.Cos(Math.PI*10/180))
                {
                    Vector3d axis = cur_dir.Cross(tarv );
                    Vector3d axis_norm=axis.Normalize();
                    double ang= Math.Acos (p);
                    R = Matrix4d.RotationMatrix(axis_norm,ang);
                }
                // T carries only the offset between midpoints and is not part of Q.
                T = Matrix4d.TranslationMatrix(context_cen2 - context_cen1);

                // Read right to left: move the source midpoint to the origin, stretch, rotate,
                // then move it to the target midpoint.
                Q = Matrix4d.TranslationMatrix(context_cen2) * R * S * Matrix4d.TranslationMatrix(new Vector3d() - context_cen1);
            }
            else
            {
                // Per-axis branch: the centroid of each point set serves as the pivot for its
                // side.
                Vector3d center1 = new Vector3d();
                Vector3d center2 = new Vector3d();
                foreach (Vector3d v in srcpts)
                {
                    center1 += v;
                }
                foreach (Vector3d v in tarpts)
                {
                    center2 += v;
                }
                center1 /= srcpts.Count;
                center2 /= tarpts.Count;
                Vector3d translate = center2 - center1;
                T = Matrix4d.TranslationMatrix(translate);
                int pairCount = srcpts.Count;
                double rx = 0, ry = 0, rz = 0;
                double sx = 0, sy = 0, sz = 0;
                for (int i = 0; i < pairCount; i++)
                {
                    Vector3d srcp = srcpts[i] - center1;
                    Vector3d tarp = tarpts[i] - center2;
                    // Per-axis scale is the least-squares ratio of centred target to centred
                    // source coordinates. When every source point lies on the centroid plane the
                    // divisor is zero, and the resulting NaN makes the whole axis fall back to
                    // 1.0 below. For example, sources (0,0,0),(2,0,0) to targets (0,0,0),(4,0,0)
                    // give rx = (-2*-1 + 2*1)/(1 + 1) = 2, while ry and rz become NaN and then 1.
                    rx += tarp.x * srcp.x;
                    ry += tarp.y * srcp.y;
                    rz += tarp.z * srcp.z;
                    sx += srcp.x * srcp.x;
                    sy += srcp.y * srcp.y;
                    sz += srcp.z * srcp.z;
                }
                rx /= sx;
                ry /= sy;
                rz /= sz;
                // Any axis whose ratio came out NaN or infinite falls back to 1.0 and is left
                // unscaled.
                if (double.IsNaN(rx) || double.IsInfinity(rx)) rx = 1.0;
                if (double.IsNaN(ry) || double.IsInfinity(ry)) ry = 1.0;
                if (double.IsNaN(rz) || double.IsInfinity(rz)) rz = 1.0;
                Vector3d scale = new Vector3d(rx, ry, rz);

                // Stops with a generic exception when translate.x is NaN.
                if (double.IsNaN(scale.x) || double.IsNaN(translate.x)) throw new Exception();
                S = Matrix4d.ScalingMatrix(scale.x, scale.y, scale.z);
                // Scales about the source centroid and then places that centroid on the target
                // centroid.
                Q = Matrix4d.TranslationMatrix(center2) * S * Matrix4d.TranslationMatrix(new Vector3d() - center1);
            }
        }



        /// <summary>
        /// Calls Update on every mesh component, then UpdatePos on every contact of the current
        /// graph, so contacts are refreshed only after all components. Does nothing unless both
        /// meshComponents and metaComponents are set.
        /// </summary>
        public void UpdateCurrentEdit()  
        {
            if (meshComponents == null || metaComponents == null) return;
            foreach (MeshComponent c in meshComponents)
            {
                c.Update();
            }

            foreach (Contact c in currgraph.contacts)
            {
                c.UpdatePos();
            }
        }

        /// <summary>
        /// Flags a component as grounded when any of its bounding-box face centres lies within eps
        /// of the lowest face centre in the graph. Stores that lowest height as ground_touch_ycoord
        /// for DeformComponent. Flags are only set here, never cleared. An empty graph stores
        /// double.MaxValue.
        /// </summary>
        public void FindGroundTouching(ComponentGraph g)
        {
                       
            if (g == null || g.meshComponents == null) return;
            List<MeshComponent> comps = g.meshComponents;
            double miny = double.MaxValue;
            foreach (MeshComponent c in comps)
            {
                foreach (Polygon p in c.boundingBox.polygons)
                {
                    double yc = p.center.pos.y;
                    if (yc < miny) miny = yc;
                }
            }
            // The tolerance is 1/64. With the lowest centre at 0.0, a component whose lowest face
            // centre is at 0.01 is flagged, but one at 0.02 is not.
            double eps = 0.015625;
            foreach (MeshComponent c in comps)
            {
                foreach (Polygon p in c.boundingBox.polygons )
                {
                    double yc = p.center.pos.y;
                    if (Math.Abs(yc - miny) < eps)
                    {
                        c.isgroundcontact = true;
                        break;
                    }
                }
            }
            g.ground_touch_ycoord = miny ;
        }

        #endregion

        #region FIND REPETITIONS

        /// <summary>
        /// find all the symmetry groups of components according to their proxy scales
        /// </summary>
        public void FindRepetitions(ComponentGraph g)
        {
            // Adopts the graph's components as the view's own and calls FitComponents before any
            // comparison; IsSymmetry then reads each component's proxy.
            if (g == null || g.meshComponents == null) return;
            this.meshComponents = g.meshComponents;
            FitComponents();
            g.symmetry_components_groups = new List<List<MeshComponent>>();

            int n = g.meshComponents.Count;
            bool[] updated = new bool[n];
            // Greedy grouping: each component not yet assigned seeds a group and collects later
            // unassigned components that match the seed itself, so a match is not chained through
            // other members. If A matches B and B matches C but A does not match C, then A and B
            // group and C is left to start its own.
            for (int i = 0; i < n; i++)
            {
                if (!updated[i])
                {
                    MeshComponent cc = g.meshComponents[i];
                    updated[i] = true;
                    List<MeshComponent> currGroup = new List<MeshComponent>();
                    //find more
                    for (int j = i + 1; j < n; j++)
                    {
                        if (!updated[j])
                        {
                            MeshComponent ccj = g.meshComponents[j];
                            bool issymmetric = IsSymmetry(cc, ccj);
                            if (issymmetric)
                            {
                                currGroup.Add(ccj);
                                updated[j] = true;
                            }
                        }
                    }

                    // A seed with no match forms no group, and its symmetryGroup is left as it
                    // was. The seed is added last, and every member points to the same list
                    // instance, so a change to the list is seen through all of them.
                    if (currGroup.Count > 0)
                    {
                        currGroup.Add(cc);
                        foreach (MeshComponent c in currGroup)
                        {
                            c.symmetryGroup = currGroup;
                        }
                        g.symmetry_components_groups.Add(currGroup);
                    }
                }
            }
        }

        /// <summary>
        /// determine whether 2 components are symmetric
        /// </summary>
        private bool IsSymmetry(MeshComponent c1, MeshComponent c2)
        {
            // Two components match when both have proxies of the same type and their scale vectors
            // differ by at most 0.01 in length. Scales (1,1,1) and (1,1,1.005) match; (1,1,1.02)
            // does not.
            if (c1.proxy == null || c2.proxy == null) return false;
            if (c1.proxy.type != c2.proxy.type) return false;
            double scale_diff = (c1.proxy.scale - c2.proxy.scale).Length();
            if (scale_diff > 0.01) return false;
            return true;
        }
        #endregion

        #region OPERATIONS ON META COMPONENTS

        /// <summary>
        /// obtain meta components from meshComponents, by merging all components with the same NAME property
        /// </summary>
        public void BuildMetaComponents(ComponentGraph g)
        {
            // Groups components by exact name equality, using the same greedy pass as
            // FindRepetitions. Each component ends up in exactly one meta component, including
            // components whose name is unique. g itself is used without a null check.
            if (g.meshComponents == null) return;
            g.metaComponents = new List<MeshComponent>();
            int n = g.meshComponents.Count;
            bool[] updated = new bool[n];
            for (int i = 0; i < n; i++)
            {
                if (!updated[i])
                {
                    List<MeshComponent> bodycomps = new List<MeshComponent>();
                    bodycomps.Add(g.meshComponents[i]);
                    updated[i] = true;

                    string basename = g.meshComponents[i].name;

                    for (int j=i+1; j<n; j++)
                    {
                        if (!updated[j] && g.meshComponents[j].name == basename)
                        {
                            bodycomps.Add(g.meshComponents[j]);
                            updated[j] = true;
                        }
                    }
                    // The meta component starts with a null mesh. Its kids are leaves: a component
                    // without kids counts as a leaf itself, and otherwise its direct kids are
                    // taken, one level deep. Each leaf's parent is set to the new meta component
                    // before CreateMesh.
                    MeshComponent mc = new MeshComponent((Mesh)null);
                    List<MeshComponent> leafnodes = new List<MeshComponent>();
                    foreach (MeshComponent c in bodycomps )
                    {
                        if (c.kids == null) leafnodes.Add(c);
                        else leafnodes.AddRange(c.kids);
                    }
                    mc.kids = leafnodes;
                    foreach (MeshComponent c in leafnodes) c.parent = mc;
                    mc.CreateMesh();
                    g.metaComponents.Add(mc);
                }
            }

            // Reads the isgroundcontact flags set by FindGroundTouching. A meta component is
            // grounded if any of its kids is.
            foreach (MeshComponent mc in g.metaComponents)
            {
                foreach (MeshComponent c in mc.kids )
                {
                    if (c.isgroundcontact )
                    {
                        mc.isgroundcontact = true;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// merge components into one mesh component, specifically designed used for spider whose legs are the same and are grouped to 1 cluster after convex-hull segmentation, therefore, these components are called kids compnents
        /// </summary>
        public MeshComponent MergeComponents(List<MeshComponent> components)
        {
            // Concatenates the vertex positions, face indices, vertex indices and group indices of
            // the given components, in list order, into one new component, and returns null for an
            // empty list. The first component's colour index is kept, and a mesh is created only
            // when meshRecord holds one.
            int n = components.Count;
            if (n < 1) return null;
            List<double> newVertexPos = new List<double>();
            List<int> newFaceIndex = new List<int>();
            List<int> newVertexIndex = new List<int>();
            List<int> newComponentsGroupIndex = new List<int>();
            foreach (MeshComponent c in components)
            {
                newVertexPos.AddRange(c.vertexPos);
                newFaceIndex.AddRange(c.faceIndex);
                newVertexIndex.AddRange(c.vertexIndex);
                newComponentsGroupIndex.AddRange(c.componentsGroupIndices);
            }
            MeshComponent mc = new MeshComponent(newVertexIndex, newVertexPos, newFaceIndex);
            mc.FindBoundingBox();
            mc.colorIdx = components[0].colorIdx;
            mc.componentsGroupIndices = newComponentsGroupIndex;
            if (meshRecord.Mesh != null) mc.CreateMesh(meshRecord.Mesh);
            return mc;
        }

        #endregion
        #region HUMAN BODY MANIPULATION
        /// <summary>
        /// drag and move around the body
        /// </summary>
        private void MoveBody()
        {
            if (selectedBodyNode == null) return;

            // The mouse position is unprojected at the screen depth of the selected node's old
            // position and at 0.5 deeper. The two points give the view ray under the cursor.
            ObtainGLProjector();
            Vector3d oldposition = selectedBodyNode.oldpos;
            Vector3d projectedFoot = glProjector.Project(oldposition);
            Vector3d unproj_pos1 = glProjector.UnProject(new Vector3d(currMousePosition, projectedFoot.z));
            Vector3d unproj_pos2 = glProjector.UnProject(new Vector3d(currMousePosition, projectedFoot.z + 0.5));
            Vector3d dir1 = (unproj_pos2 - unproj_pos1).Normalize();
            Vector3d diff = unproj_pos1 - oldposition;
            // footpos is the point on that ray nearest the old position: the first ray point minus
            // its offset from the node along the ray direction.
            Vector3d footpos = unproj_pos1 - diff.Dot(dir1) * dir1;
            Matrix4d T = Matrix4d.TranslationMatrix(footpos - oldposition);
            // Every node is placed at its own oldpos plus this offset, so repeated calls during
            // one drag do not accumulate.
            DeformBody(T);
        }

        /// <summary>
        /// move a body node along the limb directions
        /// </summary>
        private void DeformSelectedBodyNode()
        {
            // Needs a parent to pivot around, so the root node cannot be dragged this way.
            if (selectedBodyNode == null || selectedBodyNode.parent == null) return;

            ObtainGLProjector();

            Vector3d oldposition = selectedBodyNode.oldpos;
            Vector3d projectedFoot = glProjector.Project(oldposition);
            Vector3d unproj_pos1 = glProjector.UnProject(new Vector3d(currMousePosition, projectedFoot.z));
            Vector3d unproj_pos2 = glProjector.UnProject(new Vector3d(currMousePosition, projectedFoot.z + 0.5));
            Vector3d dir1 = (unproj_pos2 - unproj_pos1).Normalize();
            Vector3d diff = unproj_pos1 - oldposition;
            Vector3d footpos = unproj_pos1 - diff.Dot(dir1) * dir1;

            Vector3d parent_pos = selectedBodyNode.parent.pos;

            Vector3d oldv = oldposition - parent_pos;
            double length_ = oldv.Length() ;

            // Keeps the bone length by placing the node on the sphere around its parent, in the
            // direction of the cursor point. A parent at the origin, an old node at (0,-0.3,0) and
            // a cursor point at (0.6,0,0) give a new position of (0.3,0,0).
            Vector3d newpos = parent_pos + length_ * (footpos - parent_pos).Normalize();

            Matrix4d T = Matrix4d.TranslationMatrix(newpos - oldposition);

            // The selected node and all its descendants move by the same translation, so the limb
            // below follows without turning.
            DeformSelectedBodyNode(T);
            DeformPropagate(T);
        }

        /// <summary>
        /// obtain whole deformation of the human body
        /// </summary>
        /// <param name="T"></param>
        private void DeformBody(Matrix4d T)
        {
            // Sets pos for every node in the body from its oldpos.
            if (selectedBodyNode == null) return;
            foreach (BodyNode n in humanbody.nodes)
            {
                Vector3d oldpos = n.oldpos;
                n.pos = (T * new Vector4d(oldpos, 1)).XYZ();
            }
        }

        private void DeformSelectedBodyNode(Matrix4d T)
        {
            if (selectedBodyNode == null) return;
            Vector3d oldpos = selectedBodyNode.oldpos;
            selectedBodyNode.pos = (T * new Vector4d(oldpos, 1)).XYZ();
        }

        private void DeformPropagate(Matrix4d T)
        {
            if (selectedBodyNode == null) return;

            List<BodyNode> nodes = selectedBodyNode.GetDescendents();
            foreach (BodyNode n in nodes)
            {
                Vector3d oldpos = n.oldpos;
                n.pos = (T * new Vector4d(oldpos, 1)).XYZ();
            }
        }

        /// <summary>
        /// Calls UpdateEllipsoid on every bone first, then UpdatePos on every node.
        /// </summary>
        private void DeformUpdateSelectedBodyNode()
        {
            if (selectedBodyNode == null) return;
            foreach (BodyBone b in humanbody.bones)
            {
                b.UpdateEllipsoid();
            }
            foreach (BodyNode n in humanbody.nodes)
            {
                n.UpdatePos();
            }
        }
        
        /// <summary>
        /// Builds a fixed figure of 20 nodes and 19 bones, with y up and the hip node at the origin
        /// as tree root, and stores it as humanbody. The neck is at y 0.5, the head joint at 0.6
        /// and the top at 0.8. The arms hang from y 0.6 down to y -0.1. The legs run from hips at x
        /// ±0.18 down to y -0.9, and the feet point 0.2 along +z.
        /// </summary>
        public void BuildDefaultHumanBody()
        {
            double kneeheight = 0.3;
            double handlength = 0.1;
            double torsoHeight = 0.5;
            double headHeight = 0.1;
            double faceHeight = 0.2;
            double shoulder = 0.25;
            double armlength = 0.3;
            double shinlength = 0.4;
            double neckwidth = 0.1;
            double neckthick = 0.08;
            double shoulderwidth = 0.05;
            double shoulderthick = 0.08;
            double armwidth = 0.05;
            double armthick = 0.08;
            double handwidth = 0.05;
            double handthick = 0.05;
            double thighwidth = 0.1;
            double thighthick = 0.08;
            double crotch = 0.18;
            double footlength = 0.2;
            double footwidth = 0.05;

            double bodywidth = 0.2;
            double bodythick = 0.08;

            BodyNode crotchnode = new BodyNode("body_hip", new Vector3d(0, 0, 0));
            BodyNode neck = new BodyNode("body_neck", crotchnode.pos + new Vector3d(0, torsoHeight, 0));
            BodyNode head = new BodyNode("neck_head", neck.pos + new Vector3d(0, headHeight, 0));
            BodyNode face = new BodyNode("head", head.pos + new Vector3d(0, faceHeight, 0));
            // Shoulder nodes sit at head-joint height, offset ±0.25 in x, while the shoulder bones
            // join them to the neck node.
            BodyNode rsho = new BodyNode("shoulder_upperarm", head.pos + new Vector3d(shoulder, 0, 0));
            BodyNode rknee = new BodyNode("arm_knot", rsho.pos - new Vector3d(0, kneeheight, 0));
            BodyNode rfoot = new BodyNode("arm_hand", rknee.pos - new Vector3d(0, armlength, 0));
            BodyNode rhand = new BodyNode("hand", rfoot.pos - new Vector3d(0, handlength, 0));
            BodyNode lsho = new BodyNode("shoulder_upperarm", head.pos - new Vector3d(shoulder, 0, 0));
            BodyNode lknee = new BodyNode("arm_knot", lsho.pos - new Vector3d(0, kneeheight, 0));
            BodyNode lfoot = new BodyNode("arm_hand", lknee.pos - new Vector3d(0, armlength, 0));
            BodyNode lhand = new BodyNode("hand", lfoot.pos - new Vector3d(0, handlength, 0));
            BodyNode rhip = new BodyNode("hip_upperleg", crotchnode.pos + new Vector3d(crotch, 0, 0));
            BodyNode rkness = new BodyNode("leg_knot", rhip.pos - new Vector3d(0, torsoHeight, 0));
            BodyNode rleg = new BodyNode("leg_feet", rkness.pos - new Vector3d(0, shinlength, 0));
            // Subtracting (0,0,-footlength) moves the foot tip by +0.2 in z, so the right foot tip
            // lands at (0.18,-0.9,0.2).
            BodyNode rfeet = new BodyNode("feet", rleg.pos - new Vector3d(0, 0, -footlength));
            BodyNode lhip = new BodyNode("hip_upperleg", crotchnode.pos - new Vector3d(crotch, 0, 0));
            BodyNode lknes = new BodyNode("leg_knot", lhip.pos - new Vector3d(0, torsoHeight, 0));
            BodyNode lleg = new BodyNode("leg_feet", lknes.pos - new Vector3d(0, shinlength, 0));
            BodyNode lfeet = new BodyNode("feet", lleg.pos - new Vector3d(0, 0, -footlength));

            BodyBone body = new BodyBone(neck, crotchnode);
            BodyBone backhead = new BodyBone(face, head);
            BodyBone backneck = new BodyBone(head, neck);
            BodyBone rshoulder = new BodyBone(neck, rsho);
            BodyBone lshoulder = new BodyBone(neck, lsho);
            BodyBone rarm = new BodyBone(rsho, rknee);
            BodyBone larm = new BodyBone(lsho, lknee);
            BodyBone rrarm = new BodyBone(rknee, rfoot);
            BodyBone lrarm = new BodyBone(lknee, lfoot);
            BodyBone rhandbone = new BodyBone(rfoot, rhand);
            BodyBone lhandbone = new BodyBone(lfoot, lhand);
            BodyBone rhipbone = new BodyBone(crotchnode, rhip);
            BodyBone lhipbone = new BodyBone(crotchnode, lhip);
            BodyBone rleg2 = new BodyBone(rhip, rkness);
            BodyBone lleg2 = new BodyBone(lhip, lknes);
            BodyBone rleg3 = new BodyBone(rkness, rleg);
            BodyBone lleg3 = new BodyBone(lknes, lleg);
            BodyBone rleg4 = new BodyBone(rleg, rfeet);
            BodyBone lleg4 = new BodyBone(lleg, lfeet);

            // Every bone has its thickness and width set before CreateEllipsoid is called on it
            // below.
            body.SetThickNess(bodythick); body.SetWidth(bodywidth);
            backhead.SetThickNess(neckwidth); backhead.SetWidth(neckwidth);
            backneck.SetThickNess(neckthick); backneck.SetWidth(neckwidth);
            rshoulder.SetThickNess(shoulderthick); rshoulder.SetWidth(shoulderwidth);
            lshoulder.SetThickNess(shoulderthick); lshoulder.SetWidth(shoulderwidth);
            rarm.SetThickNess(armthick); rarm.SetWidth(armwidth);
            larm.SetThickNess(armthick); larm.SetWidth(armwidth);
            rrarm.SetThickNess(armthick); rrarm.SetWidth(armwidth);
            lrarm.SetThickNess(armthick); lrarm.SetWidth(armwidth);
            rhandbone.SetThickNess(handthick); rhandbone.SetWidth(handwidth);
            lhandbone.SetThickNess(handthick); lhandbone.SetWidth(handwidth);
            rhipbone.SetThickNess(thighthick); rhipbone.SetWidth(thighwidth);
            lhipbone.SetThickNess(thighthick); lhipbone.SetWidth(thighwidth);
            rleg2.SetThickNess(thighthick); rleg2.SetWidth(thighwidth);
            lleg2.SetThickNess(thighthick); lleg2.SetWidth(thighwidth);
            rleg3.SetThickNess(thighthick); rleg3.SetWidth(thighwidth);
            lleg3.SetThickNess(thighthick); lleg3.SetWidth(thighwidth);
            rleg4.SetThickNess(thighthick); rleg4.SetWidth(footwidth);
            lleg4.SetThickNess(thighthick); lleg4.SetWidth(footwidth);

            body.CreateEllipsoid(); backhead.CreateEllipsoid(); backneck.CreateEllipsoid();
            rshoulder.CreateEllipsoid(); lshoulder.CreateEllipsoid(); rarm.CreateEllipsoid(); larm.CreateEllipsoid();
            rrarm.CreateEllipsoid(); lrarm.CreateEllipsoid(); rhandbone.CreateEllipsoid(); lhandbone.CreateEllipsoid();
            rhipbone.CreateEllipsoid(); lhipbone.CreateEllipsoid(); rleg2.CreateEllipsoid(); lleg2.CreateEllipsoid();
            rleg3.CreateEllipsoid(); lleg3.CreateEllipsoid(); rleg4.CreateEllipsoid(); lleg4.CreateEllipsoid();

            // Nodes and bones are added in mixed order. MakeTree runs once everything has been
            // added, with crotchnode as the root.
            Body b = new Body();
            b.AddBodyBone(body);
            b.AddBodyNode(crotchnode);
            b.AddBodyNode(rsho);
            b.AddBodyNode(neck);
            b.AddBodyNode(rknee);
            b.AddBodyNode(head);
            b.AddBodyNode(rfoot);
            b.AddBodyNode(face);
            b.AddBodyNode(rhand);
            b.AddBodyNode(lsho);
            b.AddBodyNode(rhip);
            b.AddBodyNode(lknee);
            b.AddBodyNode(rkness);
            b.AddBodyNode(lfoot);
            b.AddBodyNode(rleg);
            b.AddBodyNode(lhand);
            b.AddBodyNode(rfeet);
            b.AddBodyNode(lhip);
            b.AddBodyNode(lknes);
            b.AddBodyNode(lleg);
            b.AddBodyNode(lfeet);

            b.AddBodyBone(backhead);
            b.AddBodyBone(lhandbone);
            b.AddBodyBone(backneck);
            b.AddBodyBone(rhipbone);
            b.AddBodyBone(rshoulder);
            b.AddBodyBone(lhipbone);
            b.AddBodyBone(lshoulder);
            b.AddBodyBone(rleg2);
            b.AddBodyBone(rarm);
            b.AddBodyBone(lleg2);
            b.AddBodyBone(larm);
            b.AddBodyBone(rleg3);
            b.AddBodyBone(rrarm);
            b.AddBodyBone(lleg3);
            b.AddBodyBone(lrarm);
            b.AddBodyBone(rleg4);
            b.AddBodyBone(rhandbone);
            b.AddBodyBone(lleg4);
            b.MakeTree(crotchnode);
            humanbody = b;
        }
        #endregion

        #region TEXTURE LOADER

        public void LoadTexture(string file)
        {
            // Replaces txtureImage with the loaded file and prints its pixel size.
            txtureImage = new TextureImage();
            txtureImage.Load(file);
            Program.OutputText("image: " + txtureImage.Width + "x" + txtureImage.Height, true);
        }

        #endregion

        #region PHYSICS ENGINE Simulator

        /// <summary>
        /// starts physics simulation
        /// </summary>
        public void StartSimulation()
        {
            // The simulator is built on the first call only, with ground at y -0.5 and a scene
            // made from the current graph's components and contacts. Later calls reuse that scene,
            // so graph changes made after the first call do not reach it. Each call advances one
            // 0.01 step and repaints.
            if (currgraph == null) return;
            if (simulator == null)
            {
                simulator = new PhysicsSimulator();
                simulator.AddGround(new Vector3d(0, -0.5, 0));
                simulator.Initialize();
                simulator.BuildScene(currgraph.meshComponents, currgraph.contacts);
            }
            // time step
            simulator.Step(0.01f);
            this.Refresh();
        }
        #endregion

        #region SAVE & LOAD

        

        /// <summary>
        /// file format: # objfilename componentcount, then the group indices of each component per line
        /// </summary>
        public void SaveComponentGroupInfo()
        {
            // Appends to a fixed relative path. Each save adds a header "# path count" and then
            // one line per component listing its group indices, each followed by a space.
            if (this.meshComponents == null) return;
            string filename = ".\\data\\componentGroupInfo.txt";
            StreamWriter sw = new StreamWriter(filename, true);

            sw.WriteLine("# .\\data\\components\\" + meshRecord.objName + " " + this.meshComponents.Count );
            
            foreach (MeshComponent c in this.meshComponents)
            {
                foreach (int idx in c.componentsGroupIndices )
                {
                    sw.Write(idx.ToString() + " ");
                }
                sw.WriteLine();
            }
            sw.Close();
            Program.OutputText("saved file to "+filename, true);
        }

        public void LoadComponentGroupInfo()
        {
            // Reads the blocks that SaveComponentGroupInfo writes. Lines that do not start with
            // "#" outside a block are skipped, and empty tokens left by trailing spaces are
            // ignored.
            string filename = ".\\data\\componentGroupInfo.txt";
            if (!File.Exists(filename)) return;
            char[] delimiters = new char[] { ' ', '\t' };
            string str = "";

            StreamReader sr = new StreamReader(filename);
            while (sr.Peek() != -1)
            {
                str = sr.ReadLine();
                string[] words = str.Split (delimiters);
                if(words[0]=="#")
                {
                    List<List<int>> clusterGroups = new List<List<int>>();
                    // The second header word, including its path prefix, is used as it stands as
                    // the key for graphlookupmap.
                    string objname = words[1];
                    int groupCount = int.Parse ( words[2]);
                    for (int i = 0; i < groupCount; i++)
                    {
                        str = sr.ReadLine();
                        words = str.Split(delimiters);
                        List<int> newgroup = new List<int>();
                        for (int j = 0; j < words.Length; j++)
                        {
                            if (words[j] == "") continue;
                            newgroup.Add(int.Parse(words[j]));
                        }
                        clusterGroups.Add(newgroup);
                    }
                    // The n-th group line of a block gives colorIdx n to each component index it
                    // lists. A later block for the same object overwrites the earlier colours.
                    ComponentGraph cg = spatialgraphs [graphlookupmap[objname]] ;
                    if (cg != null && cg.meshComponents != null)
                    {
                        int c = 0;
                        foreach (List<int> grp in clusterGroups)
                        {
                            foreach (int comp in grp)
                            {
                                cg.meshComponents[comp].colorIdx = c;
                            }
                            c++;
                        }
                    }
                }
            }
            sr.Close();
            Program.OutputText("loaded file " + filename, true);
        }

        /// <summary>
        /// save the segmentation results to file
        /// </summary>
        public void SaveSeg()
        {
            // Builds the .seg path by dropping the last four characters, so "model.obj" becomes
            // "model.seg". Writes the face count, then one "face component" line per face, with
            // components numbered in list order.
            if (meshRecord == null || meshComponents == null) return;
            string filename = meshRecord.Filename;
            string filename_noextension = filename.Substring(0, filename.Length - 4);
            filename_noextension += ".seg";
            StreamWriter sw = new StreamWriter(filename_noextension);
            sw.WriteLine(meshRecord.Mesh.FaceCount);
            int cnt = 0;
            foreach (MeshComponent c in meshComponents)
            {
                foreach (int fc in c.faceIndex )
                {
                    sw.WriteLine(fc + " " + cnt);
                }
                cnt++;
            }
            sw.Close();
            Program.OutputText("saved file to" + filename_noextension, true);

        }

        /// <summary>
        /// load the segmentation results from file
        /// </summary>
        public bool LoadSeg_old()
        {
            // Reads the layout SaveSeg writes: a count line, then "face component" pairs, with
            // faceClusterIndex[face] = component. Unlisted faces stay 0, and face indices must be
            // below the mesh face count that sizes the array.
            if (meshRecord == null) return false;
            string filename = meshRecord.Filename;
            string filename_noextension = filename.Substring(0, filename.Length - 4);
            filename_noextension += ".seg";
            char[] delimiters = new char[] { ' ', '\t' };
            string str = "";
            if (!File.Exists(filename_noextension)) return false;
            int[] fidx = new int[meshRecord.Mesh.FaceCount];
            StreamReader sr = new StreamReader(filename_noextension);
            str=sr.ReadLine();
            string[] words = str.Split(delimiters);
            int fc=int.Parse (words[0]);
            for (int i = 0; i < fc; i++)
            {
                str = sr.ReadLine();
                words = str.Split(delimiters);
                int faceidx=int.Parse (words[0]);
                int compidx = int.Parse(words[1]);
                fidx[faceidx] = compidx;
            }
            sr.Close();
            this.faceClusterIndex=fidx;
            Program.OutputText("loaded seg file", true);
            return true;
        }
        /// <summary>
        /// Reads one line per mesh face with no header line: the first token on line i becomes the
        /// cluster index of face i. Exactly FaceCount lines are read, so the file needs at least
        /// that many.
        /// </summary>
        public bool LoadSeg()
        {
            if (meshRecord == null) return false;
            string filename = meshRecord.Filename;
            string filename_noextension = filename.Substring(0, filename.Length - 4);
            filename_noextension += ".seg";
            char[] delimiters = new char[] { ' ', '\t' };
            string str = "";
            if (!File.Exists(filename_noextension)) return false;
            int[] fidx = new int[meshRecord.Mesh.FaceCount];
            StreamReader sr = new StreamReader(filename_noextension);
            string[] words;
            int fc = meshRecord.Mesh.FaceCount;
            for (int i = 0; i < fc; i++)
            {
                str = sr.ReadLine();
                words = str.Split(delimiters);
                int faceidx = int.Parse(words[0]);
                fidx[i] = faceidx;
            }
            sr.Close();
            this.faceClusterIndex = fidx;
            Program.OutputText("loaded seg file", true);
            return true;
        }
        #endregion
    }
}
