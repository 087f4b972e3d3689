/*
 * Fits transforms that carry a component's moved contact points from their old positions to their
 * new ones, then applies each transform to the component and to its other contacts.
 * DeformComponent chooses between FindBestTransform and FindBestTransform2 by how many updated
 * contacts there are and by whether the component touches the ground. For grounded components it
 * uses the ground height that FindGroundTouching stores on the graph. Other members group
 * components by proxy similarity or by name, merge component geometry, and solve an
 * equality-constrained quadratic program over box proxies with alglib. The rest read or write
 * group and face-segmentation text files, and these methods share state through currgraph,
 * meshComponents and meshRecord, so those fields must be set before the methods that read them.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Tao.Platform.Windows;
using Tao.OpenGl;

using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// OpenGL control whose deformation members read and write the component graphs held in the
    /// fields below.
    /// </summary>
    public class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Supplies Filename, objName and Mesh to the save, load and merge methods; MergeComponents
        /// and SaveComponentGroupInfo dereference it without a null check.
        /// </summary>
        private MeshRecord meshRecord;
        /// <summary>
        /// Graph being edited: DeformComponent reads its ground_touch_ycoord, UpdateCurrentEdit its
        /// contacts, and OptimizeBoxesParas its components, nodes and contacts.
        /// </summary>
        public ComponentGraph currgraph; 
        /// <summary>
        /// Cluster id per mesh face, filled by LoadSeg or LoadSeg_old, with one entry for each face
        /// of meshRecord.Mesh.
        /// </summary>
        private int[] faceClusterIndex;
        /// <summary>
        /// UpdateCurrentEdit does nothing while this is null.
        /// </summary>
        public List<MeshComponent> metaComponents;        
        /// <summary>
        /// FindRepetitions replaces this with the graph's own list; SaveSeg uses the position of
        /// each component in it as that component's cluster id.
        /// </summary>
        public List<MeshComponent> meshComponents;
        /// <summary>
        /// Maps the graph id found in a group-info header to an index into spatialgraphs; every id
        /// in the file must be present, because the dictionary indexer throws on a missing key.
        /// </summary>
        public static Dictionary<string, int> graphlookupmap;
        public static List<ComponentGraph> spatialgraphs;

        /// <summary>
        /// Moves a component so that its updated contacts land on their new positions: updated
        /// contacts give (oldpos, pos) pairs, and the rest are kept so the same matrix can carry
        /// them along. With tag 0 the matrix is applied through TransFromOld and Contact.Transform,
        /// with tag 1 through Transform and TransformCurrent, and with any other tag it is computed
        /// but not applied.
        /// </summary>
        public void DeformComponent(MeshComponent component, int tag)
        {
            if (component.contacts == null) return;

            List<Vector3d> srcpts = new List<Vector3d>();
            List<Vector3d> tarpts = new List<Vector3d>();
            List<Contact> noupdates = new List<Contact>();
            foreach (Contact c in component.contacts)
            {
                if (c.updated)
                {
                    srcpts.Add(c.oldpos);
                    tarpts.Add(c.pos);
                }
                else noupdates.Add(c);
            }

            // With no updated contacts there is nothing to fit, so the other contacts are only
            // marked updated and the component does not move.
            if (srcpts.Count < 1) {
                foreach (Contact c in noupdates)
                {
                    c.updated = true;
                }
                return;
            }


            Vector3d oldscale = new Vector3d(1, 1, 1);
            Vector3d oldcenter = new Vector3d();
            Matrix4d m0 = null, m1 = null, m2 = null;
            double dheight = 1.0;
            double ground_y = 0.0;
            // Without a current graph the ground anchor height is 0.
            if (currgraph != null)
                ground_y = currgraph.ground_touch_ycoord;
            // n counts only the real updated contacts, because it is taken before any ground
            // anchors are added, and the branches below choose by it.
            int n = srcpts.Count;
            if (n < 2)//because no orientation can be estimated
            {
                // A single contact on a free component gives a pure translation: the scale is 1,
                // so m2 maps srcpts[0] straight onto tarpts[0].
                if (!component.isgroundcontact)
                {
                    oldcenter = tarpts[0] - srcpts[0];
                    m0 = Matrix4d.ScalingMatrix(dheight, dheight, dheight);
                    m1 = Matrix4d.TranslationMatrix(tarpts[0]) * m0;
                    Vector3d orig = new Vector3d();
                    m2 = m1 * Matrix4d.TranslationMatrix(orig - srcpts[0]);
                }
                else//add two more for ground anchor
                {
                    // A grounded component gets a partner point at ground_y directly below each
                    // point, and the two-point fit then stretches along that vertical. Example
                    // with ground_y 0, src (0,3,0) and tar (0,5,0): the pairs become
                    // (0,3,0),(0,0,0) and (0,5,0),(0,0,0), the ratio is 5/3, the centers are
                    // (0,1.5,0) and (0,2.5,0), the ground point stays at the origin and (0,3,0)
                    // reaches (0,5,0).
                    srcpts.Add(new Vector3d(srcpts[0].x, ground_y, srcpts[0].z));
                    tarpts.Add(new Vector3d(tarpts[0].x, ground_y, tarpts[0].z));
                    FindBestTransform(srcpts, tarpts, out m0, out m1, out m2);
                }
            }
            else if (n == 2 && !component.isgroundcontact)
            {
                // Two contacts on a free component use a stretch along the contact direction, plus
                // a rotation if that direction turns by more than 10 degrees. A grounded component
                // with two contacts skips this and goes to the last branch.
                FindBestTransform(srcpts, tarpts, out m0, out m1, out m2);
            }
            else if (n == 3) //no rotation needed
            {
                // With three contacts, the target nearest the source centroid is treated as the
                // middle point. If the angle at it between the other two targets is wider than 170
                // degrees, the points are nearly collinear, so it is dropped and the two-point fit
                // runs; otherwise the three points reach the per-axis fit through
                // FindBestTransform.
                Vector3d src_center = new Vector3d(), tar_center = new Vector3d();
                foreach (Vector3d p in srcpts) src_center += p;
                foreach (Vector3d p in tarpts) tar_center += p;
                src_center /= srcpts.Count;
                tar_center /= tarpts.Count;

                oldcenter = tar_center - src_center;

                double mindist = Double.MaxValue;
                int minIdx = -1;
                for (int i = 0; i < 3; i++)
                {
                    Vector3d v = tarpts[i] - src_center;
                    double len = v.Length();
                    if (len < mindist) {
                        mindist = len;
                        minIdx = i;
                    }
                }

                Vector3d v0 = tarpts[minIdx] - tarpts[(minIdx+2)%3];
                Vector3d v1 = tarpts[minIdx] - tarpts[(minIdx+1)%3];
                v0 = v0.Normalize();
                v1 = v1.Normalize();
                double cosangle = v0.Dot(v1);
                // cos 170° is about -0.985. Example: with targets (0,0,0), (1,0,0), (2,0,0) and
                // (1,0,0) nearest, cosangle is -1 and that pair is removed.
                double tolerance = Math.Cos(170.0 / 180.0 * Math.PI);
                if (cosangle < tolerance)
                {
                    srcpts.RemoveAt(minIdx);
                    tarpts.RemoveAt(minIdx);
                }
                
                FindBestTransform(srcpts, tarpts, out m0, out m1, out m2);
            }
            else//two parallel faces
            {
                // Reached with four or more contacts, or two on a grounded component. Ground
                // anchors are added below the first two points only, and FindBestTransform2 fits a
                // per-axis scale and a translation with no rotation.
                if (component.isgroundcontact)
                {
                    srcpts.Add(new Vector3d(srcpts[0].x, ground_y, srcpts[0].z));
                    srcpts.Add(new Vector3d(srcpts[1].x, ground_y, srcpts[1].z));
                    tarpts.Add(new Vector3d(tarpts[0].x, ground_y, tarpts[0].z));
                    tarpts.Add(new Vector3d(tarpts[1].x, ground_y, tarpts[1].z));
                    n = srcpts.Count;
                }
                FindBestTransform2(srcpts, tarpts, out m0, out m1, out m2);
            }
            // Only m2 is applied, and the non-updated contacts receive the same matrix so they
            // move with the component.
            if (tag == 0)
            {
                component.TransFromOld(m2);
                foreach (Contact c in noupdates)
                {
                    c.Transform(m2);
                }
            }
            else if (tag == 1)
            {
                component.Transform(m2);
                foreach (Contact c in noupdates)
                {
                    c.TransformCurrent(m2);
                }
            }
        }

        /// <summary>
        /// Fits srcpts onto tarpts without a general rotation, and both lists must have the same
        /// length. S receives the scale part, T the shift between centers, and Q the full matrix
        /// that callers apply. For exactly two points it repeats the two-point fit of
        /// FindBestTransform; for other counts it fits one scale per world axis about the
        /// centroids.
        /// </summary>
        public void FindBestTransform2(List<Vector3d> srcpts, List<Vector3d> tarpts, out Matrix4d S, out Matrix4d T, out Matrix4d Q)
        {
            int n = srcpts.Count;

            if (n == 2)
            {
                Vector3d srccenter = (srcpts[0] + srcpts[1]) / 2.0;
                Vector3d tarcenter = (tarpts[0] + tarpts[1]) / 2.0;
                Vector3d v0 = srcpts[1] - srcpts[0];
                Vector3d v1 = tarpts[1] - tarpts[0];
                // v0 is flipped when it points against v1, so the lengths are compared for
                // matching directions and any rotation below stays within 90 degrees.
                if (v0.Dot(v1) < 0)
                    v0 = new Vector3d() - v0;
                double len = v1.Length() / v0.Length();
                S = Matrix4d.ScalingMatrix(1.0, 1.0, len);

                // Builds a frame with z along v0 and x along the horizontal perpendicular (v0.y,
                // -v0.x, 0). When v0 is vertical that perpendicular is zero, so x falls back to
                // the world x axis. Conjugating the z-only scale by this frame puts the length
                // ratio along v0.
                Vector3d z = v0.Normalize();
                Vector3d nn = new Vector3d(v0.y, -v0.x, 0.0);
                Vector3d x = nn.Normalize();
                if (v0.x == 0 && v0.y == 0) {
                    x = new Vector3d(1, 0, 0);
                }
                nn = z.Cross(x);
                Vector3d y = nn.Normalize();
                Matrix3d R = new Matrix3d(x, y, z);
                Matrix4d Rot = new Matrix4d(R);
                Rot[3, 3] = 1;
                S = Rot * S * Rot.Inverse();

                Matrix4d S0 = Matrix4d.IdentityMatrix();
                nn = v0.Normalize();
                double cosangle = nn.Dot(v1.Normalize());
                // A rotation about v0×v1 is added only when the directions differ by more than 10
                // degrees. Example: src (0,0,0),(0,0,2) and tar (1,0,0),(1,0,4) give ratio 2, an
                // identity frame and no rotation; Q takes (0,0,2) to (0,0,1), scales it to (0,0,2)
                // and shifts it to (1,0,4).
                if (cosangle < Math.Cos(Math.PI / 180.0 * 10.0))
                {
                    nn = v0.Cross(v1);
                    Vector3d axis = nn.Normalize();
                    double angle = Math.Acos(cosangle);
                    S0 = Matrix4d.RotationMatrix(axis, angle);
                }
                T = Matrix4d.TranslationMatrix(tarcenter - srccenter);
                // Read right to left: move the source center to the origin, stretch, rotate, then
                // place the result at the target center.
                Q = Matrix4d.TranslationMatrix(tarcenter) * S0 * S * Matrix4d.TranslationMatrix(new Vector3d() - srccenter);
                return;
            }

            Vector3d src_center = new Vector3d(), tar_center = new Vector3d();
            foreach (Vector3d p in srcpts) src_center += p;
            foreach (Vector3d p in tarpts) tar_center += p;
            src_center /= srcpts.Count;
            tar_center /= tarpts.Count;
            // T holds only the shift between centroids; Q below is built around the same two
            // centers.
            Vector3d tvec = tar_center - src_center;
            T = Matrix4d.TranslationMatrix(tvec);
            
            int count = srcpts.Count;
            double sx = 0, sy = 0, sz = 0;
            double dx = 0, dy = 0, dz = 0;
            for (int i = 0; i < count; i++)
            {
                Vector3d v0 = srcpts[i] - src_center;
                Vector3d v1 = tarpts[i] - tar_center;
                // The per-axis scale is the least-squares ratio of centered tar to src offsets. If
                // every src offset is zero on an axis, the division gives NaN and that axis falls
                // back to scale 1.
                sx += v1.x * v0.x; sy += v1.y * v0.y; sz += v1.z * v0.z;
                dx += v0.x * v0.x; dy += v0.y * v0.y; dz += v0.z * v0.z;
            }
            // Example: centered src x offsets -1 and +1 with tar offsets -2 and +2 give sx =
            // (2+2)/(1+1) = 2.
            sx /= dx; sy /= dy; sz /= dz;
            if (Double.IsNaN(sx) || Double.IsInfinity(sx))
                sx = 1;
            if (Double.IsNaN(sy) || Double.IsInfinity(sy))
                sy = 1;
            if (Double.IsNaN(sz) || Double.IsInfinity(sz))
                sz = 1;
            Vector3d ss = new Vector3d(sx, sy, sz);
            // NaN scales were already reset to 1 above, so this throws a bare Exception when the x
            // shift between centroids is NaN, as it is when an input x coordinate is NaN.
            if (Double.IsNaN(ss.x) || Double.IsNaN(tvec.x))
                throw new System.Exception();

            S = Matrix4d.ScalingMatrix(ss.x, ss.y, ss.z);
            Matrix4d m3 = Matrix4d.TranslationMatrix(tar_center) * S;
            Vector3d orig = new Vector3d();
            // The source centroid maps exactly onto the target centroid: it is moved to the
            // origin, left there by the scale, then shifted to tar_center.
            Q = m3 * Matrix4d.TranslationMatrix(orig - src_center);
        }

        /// <summary>
        /// Picks a fit by point count: identity for none, translation for one, stretch with an
        /// optional rotation for two, and FindBestTransform2 for three. Four or more points use a
        /// least-squares solve for per-axis scale and translation, and fall back to
        /// FindBestTransform2 when the normal matrix cannot be inverted. S and T stay identity
        /// except on the two-point, three-point and fallback paths.
        /// </summary>
        public void FindBestTransform(List<Vector3d> srcpts, List<Vector3d> tarpts, out Matrix4d S, out Matrix4d T, out Matrix4d Q)
        {
            S = T = Matrix4d.IdentityMatrix();
            Q = Matrix4d.IdentityMatrix();

            int n = srcpts.Count;
            if (n < 1)
            {
                Q = Matrix4d.IdentityMatrix();
            }
            else if (n == 1)
            {
                Q = Matrix4d.TranslationMatrix(tarpts[0] - srcpts[0]);
            }
            else if (n == 2)
            {
                Vector3d srccenter = (srcpts[0] + srcpts[1]) / 2.0;
                Vector3d tarcenter = (tarpts[0] + tarpts[1]) / 2.0;
                Vector3d v0 = srcpts[1] - srcpts[0];
                Vector3d v1 = tarpts[1] - tarpts[0];
                if (v0.Dot(v1) < 0)
                    v0 = new Vector3d() - v0;
                double len = v1.Length() / v0.Length();
                S = Matrix4d.ScalingMatrix(1.0, 1.0, len);


                Vector3d z = v0.Normalize();
                Vector3d nn = new Vector3d(v0.y, -v0.x, 0.0);
                Vector3d x = nn.Normalize();
                if (v0.x == 0 && v0.y == 0) {
                    x = new Vector3d(1, 0, 0);
                }
                nn = z.Cross(x);
                Vector3d y = nn.Normalize();
                Matrix3d R = new Matrix3d(x, y, z);
                Matrix4d Rot = new Matrix4d(R);
                Rot[3, 3] = 1;
                S = Rot * S * Rot.Inverse();
                
                Matrix4d S0 = Matrix4d.IdentityMatrix();
                nn = v0.Normalize();
                double cosangle = nn.Dot(v1.Normalize());
                if (cosangle < Math.Cos(Math.PI / 180.0 * 10.0))
                {
                    nn = v0.Cross(v1);
                    Vector3d axis = nn.Normalize();
                    double angle = Math.Acos(cosangle);
                    S0 = Matrix4d.RotationMatrix(axis, angle);                    
                }
                T = Matrix4d.TranslationMatrix(tarcenter - srccenter);
                Q = Matrix4d.TranslationMatrix(tarcenter) * S0 * S * Matrix4d.TranslationMatrix(new Vector3d() - srccenter);
            }
            else if (n == 3)
            {
                FindBestTransform2(srcpts, tarpts, out S, out T, out Q);
            }
            else
            {
                // Each point adds three rows of A·p = b, with unknowns p = (sx, sy, sz, tx, ty,
                // tz); row j states sx·src.x + tx = tar.x, and the next two rows do the same for y
                // and z.
                MatrixNd mat = new MatrixNd(n*3, 6);
                MatrixNd tarvec = new MatrixNd(n*3, 1);
                for (int i = 0, j = 0; i < n; i++, j += 3)
                {
                    Vector3d pos1 = srcpts[i], pos2 = tarpts[i];
                    mat[j, 0] = pos1.x; mat[j, 3] = 1; tarvec[j, 0] = pos2.x;
                    mat[j+1, 1] = pos1.y; mat[j+1, 4] = 1; tarvec[j+1, 0] = pos2.y;
                    mat[j+2, 2] = pos1.z; mat[j+2, 5] = 1; tarvec[j+2, 0] = pos2.z;
                }
                // Solves the normal equations p = (AᵀA)⁻¹Aᵀb; the 6×6 AᵀA is copied into a plain
                // array for alglib.rmatrixinverse.
                MatrixNd transposemat = mat.Transpose();
                MatrixNd left = transposemat.Mul(mat);
                MatrixNd right = transposemat.Mul(tarvec);
                double[,] leftarray = new double[6, 6];
                for (int i = 0; i < 6; i++)
                    for (int j = 0; j < 6; j++)
                        leftarray[i, j] = left[i, j];
                int inv_info;
                alglib.matinvreport inv_rep;
                alglib.rmatrixinverse(ref leftarray, out inv_info, out inv_rep);
                // alglib reports a successful inversion with a positive info value. A singular
                // system, such as all source points sharing one x coordinate, goes to the centroid
                // fit instead.
                if (inv_info > 0)
                {
                    for (int i = 0; i < 6; i++)
                        for (int j = 0; j < 6; j++)
                        {
                            left[i, j] = leftarray[i, j];
                        }
                    MatrixNd res = left.Mul(right);
                    
                    // Q starts from zeros, with the three scales on the diagonal and the
                    // translations in the last column, so this path never rotates.
                    Q = new Matrix4d();
                    Q[0, 0] = res[0, 0]; Q[1, 1] = res[1, 0]; Q[2, 2] = res[2, 0];
                    Q[0, 3] = res[3, 0]; Q[1, 3] = res[4, 0]; Q[2, 3] = res[5, 0];
                    Q[3, 3] = 1;
                }
                else {
                    FindBestTransform2(srcpts, tarpts, out S, out T, out Q);
                }
            }
        }

        /// <summary>
        /// Calls Update on every mesh component, then UpdatePos on every contact of currgraph.
        /// currgraph is dereferenced without a check, so it must be set whenever both component
        /// lists are.
        /// </summary>
        public void UpdateCurrentEdit()
        {
            if (meshComponents == null || metaComponents == null) return;
            foreach (MeshComponent a in meshComponents)
            {
                a.Update();
            }

            foreach (Contact c in currgraph.contacts)
            {
                c.UpdatePos();
            }
        }

        /// <summary>
        /// Finds the lowest bounding-box polygon center among g's components and marks each
        /// component with a polygon center within 1/64 of that height as touching the ground. The
        /// height goes to g.ground_touch_ycoord for DeformComponent's ground anchors. This method
        /// sets flags but never clears them, and an empty component list leaves the height at
        /// Double.MaxValue.
        /// </summary>
        public void FindGroundTouching(ComponentGraph g)
        {
            if (g == null || g.meshComponents == null) return;
            List<MeshComponent> comps = g.meshComponents;

            //check ground
            double tol = 1.0 / 64.0;
            double miny = Double.MaxValue;
            Polygon minplane = null;
            foreach (MeshComponent mc in comps)
            {
                foreach (Polygon s in mc.boundingBox.polygons)
                {
                    double py = s.center.pos.y;
                        if (py < miny)
                        {
                            miny = py;
                            minplane = s;
                        }
                }
            }
            foreach (MeshComponent mc in comps)
            {
                foreach (Polygon s in mc.boundingBox.polygons)
                {
                    double py = s.center.pos.y;
                    // Example: with miny 0.0, a face center at 0.01 counts (0.01 < 0.015625) and
                    // one at 0.02 does not; break stops at the first matching polygon of each
                    // component.
                    if (Math.Abs(py - miny) < tol)
                    {
                        mc.isgroundcontact = true;
                        break;
                    }
                }
            }

            g.ground_touch_ycoord = miny;
        }

        /// <summary>
        /// Points meshComponents at g's list and calls FitComponents, then groups components
        /// greedily: each unassigned component collects every later unassigned one that IsSymmetry
        /// matches with it. Only groups of two or more are kept, with the seed appended last, and
        /// each member's symmetryGroup references that same list. Example: for A, B, C with only
        /// A~C, the single group is [C, A]. The graph's group list is replaced on every call.
        /// </summary>
        public void FindRepetitions(ComponentGraph g)
        {
            if (g == null || g.meshComponents == null) return;
            meshComponents = g.meshComponents;

            FitComponents();

            g.symmetry_components_groups = new List<List<MeshComponent>>();
            int n = g.meshComponents.Count;
            // flags keep each component in at most one group, and candidates are compared only
            // with the seed, so matching is not transitive.
            bool[] flags = new bool[n];
            for (int i = 0; i < n; i++)
            {
                if (flags[i]) continue;
                MeshComponent mc0 = g.meshComponents[i];
                flags[i] = true;
                List<MeshComponent> comp_group = new List<MeshComponent>();
                for (int j = i + 1; j < n; j++)
                {
                    if (flags[j]) continue;
                    MeshComponent mc1 = g.meshComponents[j];
                    //have similar boudning box?
                    if (IsSymmetry(mc0, mc1))
                    {
                        comp_group.Add(mc1);
                        flags[j] = true;
                    }
                }
                if (comp_group.Count > 0)
                {
                    comp_group.Add(mc0);
                    foreach (MeshComponent m in comp_group)
                    {
                        m.symmetryGroup = comp_group;
                    }
                    g.symmetry_components_groups.Add(comp_group);
                }
            }
        }

        /// <summary>
        /// Matches when both components have proxies of the same type whose scale vectors differ by
        /// at most 0.01 in length; the threshold is absolute, not relative to box size. Example:
        /// scales (1,2,3) and (1,2,3.005) match, but (1,2,3.02) does not.
        /// </summary>
        private bool IsSymmetry(MeshComponent c1, MeshComponent c2)
        {
            if (c1.proxy == null || c2.proxy == null || c1.proxy.type != c2.proxy.type) return false;
            double similarity = (c1.proxy.scale - c2.proxy.scale).Length();
            if (similarity > 0.01) return false;            
            return true;
        }

        /// <summary>
        /// Groups g's components by exact name equality, single ones included, and builds one meta
        /// component per group. A member with kids contributes its kids instead of itself, which
        /// flattens one level, and each kid's parent is set to the new meta component before
        /// CreateMesh runs. Example: names A, B, A give one meta component over components 0 and 2
        /// and another over component 1.
        /// </summary>
        public void BuildMetaComponents(ComponentGraph g)
        {
            if (g.meshComponents == null) return;
            g.metaComponents = new List<MeshComponent>();
            int n = g.meshComponents.Count; 
            bool[] flags = new bool[n];
            for (int i = 0; i < n; i++)
            {
                if (flags[i]) continue;
                List<MeshComponent> comp_group = new List<MeshComponent>();
                comp_group.Add(g.meshComponents[i]);
                flags[i] = true;
                string name = g.meshComponents[i].name;
                for (int j = i + 1; j < n; j++)
                {
                    if (flags[j]) continue;
                    if (g.meshComponents[j].name == name)
                    {
                        comp_group.Add(g.meshComponents[j]);
                        flags[j] = true;
                    }
                }

                MeshComponent meta_comp = new MeshComponent((Mesh)null);
                List<MeshComponent> metakids = new List<MeshComponent>();
                foreach (MeshComponent c in comp_group)
                {
                    if (c.kids == null)
                        metakids.Add(c);
                    else
                        metakids.AddRange(c.kids);
                }
                meta_comp.kids = metakids;
                foreach (MeshComponent kid in metakids)
                {
                    kid.parent = meta_comp;
                }
                meta_comp.CreateMesh();
                g.metaComponents.Add(meta_comp);
            }
        }

        /// <summary>
        /// Concatenates vertex positions, face indices, vertex indices and group indices of the
        /// components in list order into one new component, which takes its colour from the first
        /// component. Returns null for zero or one component. meshRecord must be set, and the mesh
        /// is built only when meshRecord.Mesh exists.
        /// </summary>
        public MeshComponent MergeComponents(List<MeshComponent> components)
        {
            if (components.Count <= 1) return null;
            List<double> pos = new List<double>();
            List<int> fs = new List<int>();
            List<int> vertidx = new List<int>();
            List<int> componensgroupIdx = new List<int>();
            foreach (MeshComponent c in components)
            {
                pos.AddRange(c.vertexPos);
                fs.AddRange(c.faceIndex);
                vertidx.AddRange(c.vertexIndex);
                componensgroupIdx.AddRange(c.componentsGroupIndices);
            }

            MeshComponent comp = new MeshComponent(vertidx, pos, fs);
            comp.FindBoundingBox();
            comp.colorIdx = components[0].colorIdx;
            comp.componentsGroupIndices = componensgroupIdx;
            if (meshRecord.Mesh != null) comp.CreateMesh(meshRecord.Mesh);

            return comp;
        }

        #region ERGONOMIC CONSTRAINT OPTIMIZATION

        /// <summary>
        /// Returns 0, 1 or 2 for the frame axis x, y or z with the largest absolute dot product
        /// with axis, so it accepts axes that point the opposite way. Because the comparison is
        /// strict, a tie keeps the earlier axis.
        /// </summary>
        private int findBoxAlignedAxis(PolyProxy box, Vector3d axis) {
            double[] v = new double[] { (box.frame.x).Dot(axis), (box.frame.y).Dot(axis), (box.frame.z).Dot(axis) };
            int axis_index = 0;
            double maxv = Math.Abs(v[0]);
            int minus = Math.Sign(v[0]);
            for (int i = 1; i < 3; i++)
            {
                double vv = Math.Abs(v[i]);
                if (maxv<vv)
                {
                    minus = Math.Sign(v[i]);
                    maxv = vv;
                    axis_index = i;
                }
            }
            return axis_index;
        }

        /// <summary>
        /// Same choice as the overload above, and also returns the chosen frame vector and the sign
        /// of its dot product, which is 0 when the axes are perpendicular. Example: with the frame
        /// equal to the world axes and axis (0.2, -0.9, 0.1), the result is 1 with sign -1.
        /// </summary>
        private int findBoxAlignedAxis(PolyProxy box, Vector3d axis, out int sign, out Vector3d outAxis)
        {
            Vector3d[] axises = new Vector3d[] { box.frame.x, box.frame.y, box.frame.z };

            double[] v = new double[] { (box.frame.x).Dot(axis), (box.frame.y).Dot(axis), (box.frame.z).Dot(axis) };
            int axis_index = 0;
            double maxv = Math.Abs(v[0]);
            sign = Math.Sign(v[0]);
            for (int i = 1; i < 3; i++)
            {
                double vv = Math.Abs(v[i]);
                if (maxv < vv)
                {
                    sign = Math.Sign(v[i]);
                    maxv = vv;
                    axis_index = i;
                }
            }
            outAxis = axises[axis_index];
            return axis_index;
        }

        /// <summary>
        /// Changes each box proxy as little as possible while meeting linear equality constraints,
        /// using alglib's quadratic program solver. Each component that has a proxy contributes 15
        /// unknowns, and the solved values become new proxies on those components. Components
        /// without a proxy are left out of the problem.
        /// </summary>
        public void OptimizeBoxesParas(List<ErgonomicConstraint> constraints)
        {
            if (currgraph == null) return;
            List<PolyProxy> compProxies = new List<PolyProxy>();
            List<MeshComponent> comps = new List<MeshComponent>();
            List<double> initVals = new List<double>();
            foreach (MeshComponent c in currgraph.meshComponents)
            {
                if (c.proxy != null)
                {
                    compProxies.Add(c.proxy);
                    comps.Add(c);
                    initVals.AddRange(c.proxy.center.pos.ToArray());
                    initVals.AddRange(c.proxy.scale.ToArray());                    
                    initVals.AddRange(c.proxy.frame.x.ToArray());
                    initVals.AddRange(c.proxy.frame.y.ToArray());
                    initVals.AddRange(c.proxy.frame.z.ToArray());
                }
            }

            // Offsets within one block: 0-2 center, 3-5 scale, 6-8 frame.x, 9-11 frame.y, 12-14
            // frame.z.
            int nPara = 15;
            int numVars = compProxies.Count * nPara;

            double[] initVals_array = initVals.ToArray();
            // alglib minimises 0.5·xᵀQx + qᵀx, so Q = 2I and q = -2·x0 give |x − x0|² up to a
            // constant, keeping the solution as close as possible to the current values.
            double[,] Q = new double[numVars, numVars];
            for (int i = 0; i < numVars; i++) Q[i, i] = 2;
            double[] q = new double[numVars];
            for (int i = 0; i < numVars; i++) q[i] = -2.0 * initVals_array[i];
            

            List<PolyProxy> linear_coup_proxies = new List<PolyProxy>();
            foreach (ComponentGraphNode n in currgraph.nodes)
            {
                // Symmetric pairs are stored as consecutive entries. A node whose proxy is already
                // listed is skipped, so a pair reached from both of its nodes is added once.
                if (n.symmetry!=null && !linear_coup_proxies.Contains(n.meshComponent.proxy))
                {
                    linear_coup_proxies.Add(n.meshComponent.proxy);
                    linear_coup_proxies.Add(n.symmetry.meshComponent.proxy);
                }
            }


            // Rows: 7 per symmetric pair, 3 per contact and 1 per user constraint; the extra last
            // column of C holds the right-hand side.
            int nconstrs = linear_coup_proxies.Count / 2 * 7 + currgraph.contacts.Count * 3;
            nconstrs += constraints.Count;
            double[,] C = new double[nconstrs, numVars + 1];
            int idx = 0; 
            //parallellism constraints of proxies
            for (int ii = 0; ii < linear_coup_proxies.Count; ii+=2)
            {
                PolyProxy p = linear_coup_proxies[ii];
                PolyProxy qproxy = linear_coup_proxies[ii + 1];
                int idxp = compProxies.IndexOf(p) * nPara;
                int idxq = compProxies.IndexOf(qproxy) * nPara;
                // Row 1 keeps the pair's midpoint where it is along the line between the centers,
                // since axis·(p+q) = 2·axis·off. Rows 2-4 are the components of axis × (p − q) =
                // 0, which keeps the center offset parallel to its current direction. Rows 5-7
                // make the two scales equal.
                Vector3d off = (p.center.pos + qproxy.center.pos) / 2.0;
                Vector3d axis = (p.center.pos - qproxy.center.pos).Normalize();
                C[idx, idxp] = axis.x; C[idx, idxq] = axis.x;
                C[idx, idxp + 1] = axis.y; C[idx, idxq + 1] = axis.y;
                C[idx, idxp + 2] = axis.z; C[idx, idxq + 2] = axis.z;
                C[idx, numVars] = 2.0 * axis.Dot(off);
                idx++;
                C[idx, idxp] = axis.z; C[idx, idxq] = -axis.z; C[idx, idxp + 2] = -axis.x; C[idx, idxq + 2] = axis.x;
                idx++;
                C[idx, idxp + 1] = axis.x; C[idx, idxq + 1] = -axis.x; C[idx, idxp] = -axis.y; C[idx, idxq] = axis.y;
                idx++;
                C[idx, idxp + 2] = axis.y; C[idx, idxq + 2] = -axis.y; C[idx, idxp + 1] = -axis.z; C[idx, idxq + 1] = axis.z;
                idx++;
                C[idx, idxp + 3] = 1; C[idx, idxq + 3] = -1; 
                idx++;
                C[idx, idxp + 4] = 1; C[idx, idxq + 4] = -1;
                idx++;
                C[idx, idxp + 5] = 1; C[idx, idxq + 5] = -1;
                idx++;
            }

            //contact constraints
            foreach (Contact c in currgraph.contacts)
            {
                // The contact must be one world point from both boxes: center + cp.x·frame.x +
                // cp.y·frame.y + cp.z·frame.z for P equals the same sum with cq for Q, one world
                // coordinate per row. cp and cq come from the current frames and are fixed during
                // the solve, which keeps these rows linear.
                PolyProxy proxyP = c.conntectingComponents[0].proxy; 
                PolyProxy proxyQ = c.conntectingComponents[1].proxy;
                Vector3d cp = proxyP.frame.GetPointLocalCoord(c.pos);
                Vector3d cq = proxyQ.frame.GetPointLocalCoord(c.pos);
                int idxp = compProxies.IndexOf(proxyP) * nPara;
                int idxq = compProxies.IndexOf(proxyQ) * nPara;
                //x
                C[idx, idxp] = 1; C[idx, idxq] = -1;
                C[idx, idxp + 6] = cp.x; C[idx, idxp + 9] = cp.y; C[idx, idxp + 12] = cp.z;
                C[idx, idxq + 6] = -cq.x; C[idx, idxq + 9] = -cq.y; C[idx, idxq + 12] = -cq.z;
                idx++;
                //y
                C[idx, idxp + 1] = 1; C[idx, idxq + 1] = -1;
                C[idx, idxp + 7] = cp.x; C[idx, idxp + 10] = cp.y; C[idx, idxp + 13] = cp.z;
                C[idx, idxq + 7] = -cq.x; C[idx, idxq + 10] = -cq.y; C[idx, idxq + 13] = -cq.z;
                idx++;
                //z
                C[idx, idxp + 2] = 1; C[idx, idxq + 2] = -1;
                C[idx, idxp + 8] = cp.x; C[idx, idxp + 11] = cp.y; C[idx, idxp + 14] = cp.z;
                C[idx, idxq + 8] = -cq.x; C[idx, idxq + 11] = -cq.y; C[idx, idxq + 14] = -cq.z;
                idx++;
            }

            //user constraints
            foreach (ErgonomicConstraint ec in constraints)
            {
                switch (ec.type)
                {
                    // Height fixes center.y, Width fixes the scale entry at offset 4, Angle fixes
                    // the dot product of the chosen frame axis with refvector, and Ground fixes
                    // center.y minus that scale entry. A type not listed here leaves its reserved
                    // row all zero.
                    case ErgonomicConstraintType.Height:
                        {
                            int ii = compProxies.IndexOf(ec.box1) * nPara;
                            C[idx, ii + 1] = 1; C[idx, numVars] = ec.value;
                            idx++;
                        }
                         break;
                    case ErgonomicConstraintType.Width:
                        {
                            int ii = compProxies.IndexOf(ec.box1) * nPara;
                            C[idx, ii + 4] = 1; C[idx, numVars] = ec.value;
                            idx++;
                        }                        
                        break;
                    case ErgonomicConstraintType.Angle:
                        {
                            int ii = compProxies.IndexOf(ec.box1) * nPara;
                            int start_idx = 6 + 3 * ec.axisIndex1;
                            Vector3d reference_vector = ec.refvector;
                            C[idx, ii + start_idx] = reference_vector.x;
                            C[idx, ii + start_idx + 1] = reference_vector.y;
                            C[idx, ii + start_idx + 2] = reference_vector.z;
                            C[idx, numVars] = ec.value;
                            idx++;
                        }
                        break;
                    case ErgonomicConstraintType.Ground:
                        {
                            int ii = compProxies.IndexOf(ec.box1) * nPara;
                            C[idx, ii + 1] = 1; C[idx, ii + 4] = -1; C[idx, numVars] = ec.value;
                            idx++;
                        }
                        break;
                }
            }
            
            // All-zero k makes every row of C an equality constraint for alglib.minqpsetlc.
            int[] k = new int[nconstrs];

            alglib.minqpstate state;
            alglib.minqpcreate(numVars, out state);
            alglib.minqpsetquadraticterm(state, Q);
            alglib.minqpsetlinearterm(state, q);

            alglib.minqpsetlc(state, C, k);

            // The Cholesky-based solver relies on a positive definite quadratic term, which Q = 2I
            // provides.
            alglib.minqpsetalgocholesky(state);

            alglib.minqpoptimize(state);

            double[] x;
            alglib.minqpreport rep;
            alglib.minqpresults(state, out x, out rep);

            // The solution is read in 15-value blocks in the order of compProxies, so
            // finalpara_idx pairs each block with its component, and each new proxy keeps the old
            // one's index.
            int finalpara_idx = 0;
            for (int i = 0; i < numVars; i += nPara)
            {
                PolyProxy proxy = new PolyProxy(new Vector3d(x, i), new Vector3d(x, i + 3), new Vector3d(x, i + 6), 
                    new Vector3d(x, i + 9), new Vector3d(x, i + 12));
                proxy.index = compProxies[finalpara_idx].index;
                compProxies[finalpara_idx] = proxy;
                comps[finalpara_idx].proxy = proxy;
                finalpara_idx++;
            }
        }

#endregion

        #region Component Group Symmetry
        /// <summary>
        /// Appends a header of the form "# &lt;component path&gt; &lt;count&gt;" to
        /// .\data\componentGroupInfo.txt, followed by one line per component listing its
        /// componentsGroupIndices separated by spaces. Because the file is opened for appending,
        /// repeated saves add further blocks.
        /// </summary>
        public void SaveComponentGroupInfo()
        {
            if (meshComponents == null) return;
            string fname = ".\\data\\componentGroupInfo.txt";
            StreamWriter writer = new StreamWriter(fname, true);
            writer.WriteLine("# " + ".\\data\\components\\" + meshRecord.objName + " " + meshComponents.Count);
            foreach(MeshComponent c in meshComponents)
            {
                foreach (int i in c.componentsGroupIndices) writer.Write(i.ToString() + " ");
                writer.WriteLine();
            }
            writer.Close();
            Program.OutputText("saved file to " + fname, true);
        }

        /// <summary>
        /// Reads every block of the group-info file. The header's second word picks a graph through
        /// graphlookupmap and spatialgraphs, and the third word says how many index lines follow.
        /// Every component listed on the k-th such line gets colorIdx k, and lines outside a block
        /// that do not start with "#" are skipped.
        /// </summary>
        public void LoadComponentGroupInfo()
        {
            string fname = ".\\data\\componentGroupInfo.txt";
            if (!File.Exists(fname)) return;
            char[] delimiterChars = { ' ', '\t' };
            string line = "";            
            StreamReader reader = new StreamReader(fname);
            while (reader.Peek() != -1)
            {
                line = reader.ReadLine();
                string[] words = line.Split(delimiterChars);
                string firstword = words[0];
                if (firstword == "#")
                {
                    List<List<int>> comp_groups = new List<List<int>>();
                    string graph_id = words[1];
                    int groups_num = Int32.Parse(words[2]);
                    for (int i = 0; i < groups_num; i++)
                    {
                        line = reader.ReadLine();
                        words = line.Split(delimiterChars);
                        List<int> group = new List<int>();
                        for (int j = 0; j < words.Length; j++)
                        {
                            // Empty entries come from the trailing space written after each index
                            // and from doubled delimiters.
                            if (words[j] == "") continue;
                            group.Add(Int32.Parse(words[j]));                                
                        }
                        comp_groups.Add(group);
                    }

                    ComponentGraph  graph = spatialgraphs[graphlookupmap[graph_id]];
                    if (graph != null && graph.meshComponents != null)
                    {
                        int col_idx = 0;
                        foreach (List<int> comp_group in comp_groups)
                        {
                            foreach (int idx in comp_group)
                            {
                                graph.meshComponents[idx].colorIdx = col_idx;
                            }
                            col_idx++;
                        }
                    }
                }
            }
            reader.Close();
            Program.OutputText("loaded file " + fname, true);
        }
        #endregion
        #region Segment
        /// <summary>
        /// Writes a .seg file named after the mesh file with its last four characters removed, so
        /// chair.obj gives chair.seg. The first line holds the face count, and each face index of
        /// each component follows as a "face cluster" line, with the component's position in
        /// meshComponents as the cluster.
        /// </summary>
        public void SaveSeg()
        {
            if (meshRecord == null || meshComponents == null) return;
            string fname = meshRecord.Filename;
            string fname0 = fname.Substring(0, fname.Length - 4);
            fname0 += ".seg";
            StreamWriter writer = new StreamWriter(fname0);
            writer.WriteLine(meshRecord.Mesh.FaceCount);
            int idx = 0;
            foreach (MeshComponent c in meshComponents)
            {
                foreach (int f in c.faceIndex)
                {
                    writer.WriteLine(f + " " + idx);
                }
                idx++;
            }
            writer.Close();
            Program.OutputText("saved file to" + fname0, true);
        }

        /// <summary>
        /// Reads the layout SaveSeg writes: a face count that must match the mesh, then that many
        /// "face cluster" lines. Faces not listed keep cluster 0, since the new array starts
        /// zeroed.
        /// </summary>
        public bool LoadSeg_old()
        {
            if (meshRecord == null) return false;
            string fname = meshRecord.Filename;
            string fname0 = fname.Substring(0, fname.Length - 4);
            fname0 += ".seg";
            char[] delimiterChars = { ' ', '\t' };
            string line = "";
            
            if (!File.Exists(fname0)) return false;
            int[] fClusterIndex = new int[meshRecord.Mesh.FaceCount];
            StreamReader reader = new StreamReader(fname0);
            line = reader.ReadLine();
            string[] words = line.Split(delimiterChars);

            int facenum = Int32.Parse(words[0]);
            if (meshRecord.Mesh.FaceCount != facenum)
            {
                Program.OutputText("Wrong face number!", true);
                return false;
            }
            for (int i = 0; i < facenum; i++)
            {
                line = reader.ReadLine();
                words = line.Split(delimiterChars);
                int faceidx = Int32.Parse(words[0]);
                int clusteridx = Int32.Parse(words[1]);
                fClusterIndex[faceidx] = clusteridx;
            }

            reader.Close();
            this.faceClusterIndex = fClusterIndex;
            Program.OutputText("loaded seg file", true);
            return true;
        }
        #endregion

        /// <summary>
        /// Reads a .seg file with no header: line i holds the cluster of face i, exactly FaceCount
        /// lines are read, and only the first word of each line is used. faceClusterIndex is
        /// replaced only after every line has been parsed.
        /// </summary>
        public bool LoadSeg()
        {
            if (meshRecord == null) return false;
            string fname = meshRecord.Filename;
            string fname0 = fname.Substring(0, fname.Length - 4);
            fname0 += ".seg";
            char[] delimiterChars = { ' ', '\t' };
            string line = "";

            if (!File.Exists(fname0)) return false;
            int[] fClusterIndex = new int[meshRecord.Mesh.FaceCount];
            StreamReader reader = new StreamReader(fname0);
            int facenum = meshRecord.Mesh.FaceCount;
            for (int i = 0; i < facenum; i++)
            {
                line = reader.ReadLine();
                string[] words = line.Split(delimiterChars);
                int clusteridx = Int32.Parse(words[0]);
                fClusterIndex[i] = clusteridx;
            }

            reader.Close();
            this.faceClusterIndex = fClusterIndex;
            Program.OutputText("loaded seg file", true);
            return true;
        }
    }
}
