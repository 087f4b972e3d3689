using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using MyLinearSolver;
using Accord.Statistics.Analysis;

namespace SmartArrangement {
    /// <summary>
    /// A piece of the assembly given either as raw vertex and face arrays or as a Mesh, with its
    /// box, proxy, contacts and neighbouring pieces.
    /// </summary>
    public class MeshComponent {
        #region fields
        public int vertexCount;
        public ComponentType type = ComponentType.Meta; // type of the component
        public int componentIndex = -1; // index of the mesh component
        public int colorIdx = 10;  // index for color
        public bool isgroundcontact = false;
        public bool handled = false;
        public string name = "Unknown";// name of the component
        public List<int> componentsGroupIndices = null; // connected components contained by A
        public double[] vertexPos = null; // vertex position. The same position's, will be replicated several times, because tranforming the sample points on the surface of a sphere (along two different axis could result in the same coordinate).
        public int[] faceIndex = null; // index of face comprising three vertices (from the vertexPos array)
        public int[] vertexIndex = null; // which vertices that belong to the mesh
        public Mesh mesh = null; // the mesh
        public ComponentGraphNode node = null; // graph node
        public PolyProxy boundingBox = null; //  bounding box
        public PolyProxy proxy = null; // assume to be rectangle
        public MeshComponent parent = null; // parent component
        public List<MeshComponent> adjComponents = null; // adjcent components
        public List<MeshComponent> kids = null; //  children components (potentially the meshes that are combined in graph grammar rules)
        public List<MeshComponent> symmetryGroup = null; // symmetry group that it belongs to
        public List<Contact> contacts = null; // contact points with adjacent components
        public Vector3d[] axes = new Vector3d[3]; // three axes through pca component analysis
        public int mainAxis = -1; // which axis, x, y or z is considered to be more "perpendicular" to the ground level
        public int originalMCidx = -1; // in case a mesh component has been cloned, we need to know where it came from
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vindex"></param>
        /// <param name="vpos"></param>
        /// <param name="findex"></param>
        public MeshComponent(List<int> vindex, List<double> vpos, List<int> findex) {
            // The list constructor copies into new arrays; the array constructor below keeps the
            // caller's arrays, so later edits on either side are shared.
            vertexIndex = vindex.ToArray();
            vertexPos = vpos.ToArray();
            faceIndex = findex.ToArray();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vindex"></param>
        /// <param name="vpos"></param>
        /// <param name="findex"></param>
        public MeshComponent(int[] vindex, double[] vpos, int[] findex) {
            vertexIndex = vindex;
            vertexPos = vpos;
            faceIndex = findex;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="m"></param>
        public MeshComponent(Mesh m) {
            mesh = m;
            FindBoundingBox();
        }
        #endregion

        #region functions
        /// <summary>
        /// Maximum Coordinates = Right Bounding Point of the bounding box
        /// </summary>
        /// <returns></returns>
        public Vector3d MaxCoord() {
            // Valid only after a bounding box exists; points3[6] is the max corner for the
            // axis-aligned box, not for a PCA box.
            return boundingBox.points3[6].pos;
        }
        /// <summary>
        /// Minimum Coordinates = Left Bounding Point of the bounding box
        /// </summary>
        /// <returns></returns>
        public Vector3d MinCoord() {
            return boundingBox.points3[0].pos;
        }
        /// <summary>
        /// Add a contact point
        /// </summary>
        /// <param name="c"></param>
        public void AddContact(Contact c) {
            if (contacts == null) {
                contacts = new List<Contact>();
            }
            // Duplicates are dropped; Contains uses Contact's equality.
            if (!contacts.Contains(c)) contacts.Add(c);
        }
        /// <summary>
        /// find bounding box
        /// </summary>
        public void FindBoundingBox() {
            Vector3d MaxCoord = new Vector3d(Double.MinValue, Double.MinValue, Double.MinValue);
            Vector3d MinCoord = new Vector3d(Double.MaxValue, Double.MaxValue, Double.MaxValue);
            // Without a mesh the box comes from vertexPos; with neither, the old box stays as it
            // was.
            if (mesh == null) {
                if (vertexPos == null) return;
                vertexCount = vertexPos.Length / 3;
                for (int vIdx = 0, vIdx3 = 0; vIdx < vertexCount; vIdx++, vIdx3 += 3) {
                    Vector3d v = new Vector3d(vertexPos, vIdx3);
                    MaxCoord = Vector3d.Max(MaxCoord, v);
                    MinCoord = Vector3d.Min(MinCoord, v);
                }
            } else {
                MaxCoord = mesh.MaxCoord();
                MinCoord = mesh.MinCoord();
            }
            Vector3d v0 = new Vector3d(MinCoord.x, MaxCoord.y, MinCoord.z);
            Vector3d v1 = new Vector3d(MaxCoord.x, MinCoord.y, MinCoord.z);
            Vector3d v2 = new Vector3d(MaxCoord.x, MaxCoord.y, MinCoord.z);
            Vector3d v3 = new Vector3d(MinCoord.x, MaxCoord.y, MaxCoord.z);
            Vector3d v4 = new Vector3d(MaxCoord.x, MinCoord.y, MaxCoord.z);
            Vector3d v5 = new Vector3d(MinCoord.x, MinCoord.y, MaxCoord.z);

            Point3[] points1 = new Point3[] { new Point3(MinCoord), new Point3(v0), new Point3(v2), new Point3(v1) };
            Point3[] points2 = new Point3[] { new Point3(v5), new Point3(v3), new Point3(MaxCoord), new Point3(v4) };
            Polygon p1 = new Polygon(points2);
            Polygon p2 = new Polygon(points1);
            boundingBox = new PolyProxy(p2, p1);

        }
        /// <summary>
        /// Fills axes with the principal axes ordered by variance; it throws if fewer than three
        /// are found and does nothing when vertexPos is null.
        /// </summary>
        public void CalculatePCAxes() {
            if (vertexPos == null) return;
            vertexCount = vertexPos.Length / 3;
            // approximate the three principle axes of the component via pca
            int vcount = vertexCount;
            double[,] vtx = new double[vcount, 3];
            int vIdx = 0; // index to refer to the vertex
            double avgX = 0, avgY = 0, avgZ = 0;
            for (int vIdx3 = 0; vIdx < vcount; vIdx++, vIdx3 += 3) {
                // this is based on the vertex positions
                vtx[vIdx, 0] = vertexPos[vIdx3];
                vtx[vIdx, 1] = vertexPos[vIdx3 + 1];
                vtx[vIdx, 2] = vertexPos[vIdx3 + 2];
                avgX += vtx[vIdx, 0];
                avgY += vtx[vIdx, 1];
                avgZ += vtx[vIdx, 2];
            }
            avgX /= vcount;
            avgY /= vcount;
            avgZ /= vcount;
            Vector3d center = new Vector3d(avgX, avgY, avgZ);
            // Computes the principal component analysis

            PrincipalComponentAnalysis pca = new PrincipalComponentAnalysis(vtx, AnalysisMethod.Center);
            pca.Compute();
            if (pca.Components.Count < 3) {
                // ERROR!
                Program.OutputText(" < 3 principle axies found!", true);
                throw new Exception();
            }
            axes[0] = new Vector3d(pca.Components[0].Eigenvector, 0).Normalize();
            axes[1] = new Vector3d(pca.Components[1].Eigenvector, 0).Normalize();
            axes[2] = new Vector3d(pca.Components[2].Eigenvector, 0).Normalize();
        }
        /// <summary>
        /// Fills the box's sample lists: the 8 corners, 4 edge lines along the dominant axis, then
        /// 100x100 grids on all six faces, about 60,408 points in all. Needs boundingBox and
        /// vertexPos to be set.
        /// </summary>
        public void SamplePointsOnBbox() {
            CalculatePCAxes(); // axes are sorted descendingly

            boundingBox.sampledPointsOnBox = new List<Point3>();
            boundingBox.sampledPointsOnBox_visual = new List<Vector3d>();
            // original corners of the bbox
            for (int j = 0; j < 8; j++) {
                boundingBox.sampledPointsOnBox.Add(new Point3(boundingBox.points3[j].pos));
                boundingBox.sampledPointsOnBox_visual.Add(new Vector3d(boundingBox.points3[j].pos));
            }

            // mainAxis is the world axis with the largest component in the first principal axis;
            // if axes[0] is all zero it stays -1 and the indexing below fails.
            mainAxis = -1;
            double largestabsv = 0;
            for (int j = 0; j < 3; j++) {
                if (Math.Abs(axes[0][j]) > largestabsv) {
                    largestabsv = Math.Abs(axes[0][j]);
                    mainAxis = j;
                }
            }
            // decide how many steps are taken
            int nsamples = 100;
            Point3[] points = new Point3[4];
            //choose the corners, which determine the points on the faces that are spanned by the coord axis of the bbox and the "largestaxis"
            // which is defined by the principal axis of the assembly root component
            int[] idx = new int[4];
            // Each set of four corners is one end face of the box, the face perpendicular to
            // mainAxis; shifting these corners along mainAxis traces the four box edges that run
            // along it.
            switch (mainAxis) {
                case 0: idx = new int[] { 0, 1, 5, 4 }; break;
                case 1: idx = new int[] { 0, 4, 7, 3 }; break;
                case 2: idx = new int[] { 0, 1, 2, 3 }; break;
            }
            // Step along mainAxis; with 100 steps starting at 0 the last sample lands one step
            // short of the far face.
            double interval = (boundingBox.points3[6].pos[mainAxis] - boundingBox.points3[0].pos[mainAxis]) / nsamples;
            for (int j = 0; j < 4; j++) points[j] = boundingBox.points3[idx[j]];
            // Flips axes[0] so it points toward positive mainAxis, giving later users a consistent
            // sign.
            if (axes[0][mainAxis] < 0) axes[0] = -1.0 * axes[0];
            for (int i = 0; i < nsamples; i++) {
                for (int j = 0; j < 4; j++) {
                    Point3 p = new Point3(points[j].pos);
                    p.pos[mainAxis] += interval * i;
                    boundingBox.sampledPointsOnBox.Add(p);
                    boundingBox.sampledPointsOnBox_visual.Add(new Vector3d(p.pos));
                }
            }
            // all faces of the bbox
            Vector3d start = boundingBox.points3[0].pos;
            Vector3d end = boundingBox.points3[4].pos;
            Vector3d originalEnd = boundingBox.points3[1].pos;
            Vector3d dir1 = new Vector3d(0, 0, 1); //z
            Vector3d dir2 = new Vector3d(0, 1, 0); // y
            double adjustedInterval1 = (end.z - start.z) / nsamples;
            double adjustedInterval2 = (originalEnd.y - start.y) / nsamples;
            SampleOnFace(start, dir1, dir2, nsamples, adjustedInterval1, adjustedInterval2);
            start = boundingBox.points3[3].pos;
            end = boundingBox.points3[7].pos;
            originalEnd = boundingBox.points3[2].pos;
            adjustedInterval1 = (end.z - start.z) / nsamples;
            adjustedInterval2 = (originalEnd.y - start.y) / nsamples;
            SampleOnFace(start, dir1, dir2, nsamples, adjustedInterval1, adjustedInterval2);

            start = boundingBox.points3[0].pos;
            end = boundingBox.points3[3].pos;
            originalEnd = boundingBox.points3[1].pos;
            dir1 = new Vector3d(1, 0, 0); //x
            dir2 = new Vector3d(0, 1, 0); // y
            adjustedInterval1 = (end.x - start.x) / nsamples;
            adjustedInterval2 = (originalEnd.y - start.y) / nsamples;
            SampleOnFace(start, dir1, dir2, nsamples, adjustedInterval1, adjustedInterval2);
            start = boundingBox.points3[4].pos;
            end = boundingBox.points3[7].pos;
            originalEnd = boundingBox.points3[5].pos;
            adjustedInterval1 = (end.x - start.x) / nsamples;
            adjustedInterval2 = (originalEnd.y - start.y) / nsamples;
            SampleOnFace(start, dir1, dir2, nsamples, adjustedInterval1, adjustedInterval2);


            start = boundingBox.points3[0].pos;
            end = boundingBox.points3[3].pos;
            originalEnd = boundingBox.points3[4].pos;
            dir1 = new Vector3d(1, 0, 0); //x
            dir2 = new Vector3d(0, 0, 1); // z
            adjustedInterval1 = (end.x - start.x) / nsamples;
            adjustedInterval2 = (originalEnd.z - start.z) / nsamples;
            SampleOnFace(start, dir1, dir2, nsamples, adjustedInterval1, adjustedInterval2);
            start = boundingBox.points3[1].pos;
            end = boundingBox.points3[2].pos;
            originalEnd = boundingBox.points3[5].pos;
            adjustedInterval1 = (end.x - start.x) / nsamples;
            adjustedInterval2 = (originalEnd.z - start.z) / nsamples;
            SampleOnFace(start, dir1, dir2, nsamples, adjustedInterval1, adjustedInterval2);
        }
        /// <summary>
        /// sample points on a face of the bouning box
        /// </summary>
        /// <param name="start_dir1"></param>
        /// <param name="dir1"></param>
        /// <param name="dir2"></param>
        /// <param name="nsample"></param>
        /// <param name="interval_1"></param>
        /// <param name="interval_2"></param>
        public void SampleOnFace(Vector3d start_dir1, Vector3d dir1, Vector3d dir2, int nsample, double interval_1, double interval_2) {
            // Grid of nsample by nsample points from start_dir1 along dir2 then dir1; the far
            // edges are excluded because i and j stop at nsample - 1.
            for (int i = 0; i < nsample; i++) {
                Vector3d start2 = start_dir1 + i * interval_2 * dir2;
                for (int j = 0; j < nsample; j++) {
                    Vector3d p = start2 + j * interval_1 * dir1;
                    boundingBox.sampledPointsOnBox_visual.Add(p);
                    boundingBox.sampledPointsOnBox.Add(new Point3(p));
                }
            }
        }
        /// <summary>
        /// clone this mesh component
        /// </summary>
        /// <returns></returns>
        public Object Clone() {
            // Deep copies the arrays so the clone can be moved separately; the mesh is rebuilt
            // from this one's mesh, and contacts, neighbours and kids are not carried over.
            int[] _vertexIndex = new int[vertexIndex.Length];
            vertexIndex.CopyTo(_vertexIndex, 0);
            double[] _vertexPos = new double[vertexPos.Length];
            vertexPos.CopyTo(_vertexPos, 0);
            int[] _faceIndex = new int[faceIndex.Length];
            faceIndex.CopyTo(_faceIndex, 0);
            MeshComponent mc = new MeshComponent(_vertexIndex, _vertexPos, _faceIndex);
            // This component's mesh already uses local vertex indices, so its faces are copied
            // onto the cloned vertex positions.
            if (mesh != null) {
                int[] _meshFaceIndex = new int[mesh.FaceIndex.Length];
                mesh.FaceIndex.CopyTo(_meshFaceIndex, 0);
                mc.mesh = new Mesh(_vertexPos, _meshFaceIndex);
            }
            mc.FindBoundingBox();
            mc.componentIndex = componentIndex;
            mc.mainAxis = mainAxis;
            mc.originalMCidx = originalMCidx;
            return mc;
        }
        /// <summary>
        /// find PCA bounding box
        /// </summary>
        public void FindPCABoundingBox() {
            /* 
             *                       p7 ------------ p6
             *                       /|             /|
             *                      / |            / |
             *                     /  |           /  |
             *                    p4 -------------p5 |
             *        ^ y         |   |          |   |
             *       /            |   |          |   |
            /             | p3 ----|----------| p2--| 
           /              |  /     |          |  /  
          /               | / center        | / 
         /                |/      |          |/
        / z              p0 ----------------p1
       ------------->x 
             */
            if (vertexPos == null) return;
            vertexCount = vertexPos.Length / 3;
            // approximate the three principle axes of the component via pca
            int vcount = vertexCount;
            double[,] vtx = new double[vcount, 3];
            int vIdx = 0; // index to refer to the vertex
            double avgX = 0, avgY = 0, avgZ = 0;
            for (int vIdx3 = 0; vIdx < vcount; vIdx++, vIdx3 += 3) {
                // this is based on the vertex positions
                vtx[vIdx, 0] = vertexPos[vIdx3];
                vtx[vIdx, 1] = vertexPos[vIdx3 + 1];
                vtx[vIdx, 2] = vertexPos[vIdx3 + 2];
                avgX += vtx[vIdx, 0];
                avgY += vtx[vIdx, 1];
                avgZ += vtx[vIdx, 2];
            }
            avgX /= vcount;
            avgY /= vcount;
            avgZ /= vcount;
            Vector3d center = new Vector3d(avgX, avgY, avgZ);
            // Computes the principal component analysis

            PrincipalComponentAnalysis pca = new PrincipalComponentAnalysis(vtx, AnalysisMethod.Center);
            pca.Compute();
            if (pca.Components.Count < 3) {
                // ERROR!
                Program.OutputText(" < 3 principle axies found!", true);
                throw new Exception();
            }
            Vector3d axis0 = new Vector3d(pca.Components[0].Eigenvector, 0).Normalize();
            Vector3d axis1 = new Vector3d(pca.Components[1].Eigenvector, 0).Normalize();
            Vector3d axis2 = new Vector3d(pca.Components[2].Eigenvector, 0).Normalize();

            double[,] tranVtx = pca.Transform(vtx, 3);
            double xmax = Double.MinValue;
            double ymax = Double.MinValue;
            double zmax = Double.MinValue;
            double xmin = Double.MaxValue;
            double ymin = Double.MaxValue;
            double zmin = Double.MaxValue;
            for (vIdx = 0; vIdx < vcount; vIdx++) {
                if (xmax < tranVtx[vIdx, 0]) xmax = tranVtx[vIdx, 0];
                if (xmin > tranVtx[vIdx, 0]) xmin = tranVtx[vIdx, 0];
                if (ymax < tranVtx[vIdx, 1]) ymax = tranVtx[vIdx, 1];
                if (ymin > tranVtx[vIdx, 1]) ymin = tranVtx[vIdx, 1];
                if (zmax < tranVtx[vIdx, 2]) zmax = tranVtx[vIdx, 2];
                if (zmin > tranVtx[vIdx, 2]) zmin = tranVtx[vIdx, 2];
            }
            double transCenter0 = (xmax + xmin) / 2;
            double d0 = (xmax - xmin) / 2;
            double transCenter1 = (ymax + ymin) / 2;
            double d1 = (ymax - ymin) / 2;
            double transCenter2 = (zmax + zmin) / 2;
            double d2 = (zmax - zmin) / 2;

            center += (transCenter0 * axis0) + (transCenter1 * axis1) + (transCenter2 * axis2);

            Vector3d d = new Vector3d(d0, d1, d2);

            Vector3d p0 = center - d.x * axis0 - d.y * axis1 - d.z * axis2;
            Vector3d p1 = center - d.x * axis0 + d.y * axis1 - d.z * axis2;
            Vector3d p2 = center + d.x * axis0 + d.y * axis1 - d.z * axis2;
            Vector3d p3 = center + d.x * axis0 - d.y * axis1 - d.z * axis2;
            Vector3d p4 = center - d.x * axis0 - d.y * axis1 + d.z * axis2;
            Vector3d p5 = center - d.x * axis0 + d.y * axis1 + d.z * axis2;
            Vector3d p6 = center + d.x * axis0 + d.y * axis1 + d.z * axis2;
            Vector3d p7 = center + d.x * axis0 - d.y * axis1 + d.z * axis2;


            Point3[] points1 = new Point3[] { new Point3(p0), new Point3(p1), new Point3(p2), new Point3(p3) };
            Point3[] points2 = new Point3[] { new Point3(p4), new Point3(p5), new Point3(p6), new Point3(p7) };
            Polygon p_1 = new Polygon(points2);
            Polygon p_2 = new Polygon(points1);
            boundingBox = new PolyProxy(p_2, p_1);
        }
        /// <summary>
        /// create mesh
        /// </summary>
        /// <param name="originalMesh"></param>
        public void CreateMesh(Mesh originalMesh) {
            // Maps global vertex indices to local 0..n-1 in vertexIndex order; a repeated index
            // throws from Dictionary.Add.
            Dictionary<int, int> dictVertexIndex = new Dictionary<int, int>();
            int new_count = 0;
            foreach (int idx in vertexIndex) {
                dictVertexIndex.Add(idx, new_count++);
            }
            int[] _faceindex = new int[faceIndex.Length * 3];
            int k = 0;
            // faceIndex holds face numbers in the original mesh, each pointing at three vertex
            // indices; every one of those vertices has to be in vertexIndex or the lookup throws.
            foreach (int idx in faceIndex) {
                int origin_fIdx = idx * 3;
                _faceindex[k] = dictVertexIndex[originalMesh.FaceIndex[origin_fIdx]];
                _faceindex[k + 1] = dictVertexIndex[originalMesh.FaceIndex[origin_fIdx + 1]];
                _faceindex[k + 2] = dictVertexIndex[originalMesh.FaceIndex[origin_fIdx + 2]];
                k += 3;
            }
            mesh = new Mesh(vertexPos, _faceindex);
        }
        /// <summary>
        /// Builds a combined mesh from the kids' meshes only when there is no mesh yet; kids
        /// without a mesh are left out.
        /// </summary>
        public void CreateMesh() {
            if (mesh != null || kids == null) return;
            List<Mesh> meshList = new List<Mesh>();
            foreach (MeshComponent mc in kids) {
                if (mc.mesh != null) meshList.Add(mc.mesh);
            }
            mesh = Mesh.CreateMesh(meshList);
        }
        /// <summary>
        /// add adj components
        /// </summary>
        /// <param name="mc"></param>
        public void AddAdjComponent(MeshComponent mc) {
            if (adjComponents == null) adjComponents = new List<MeshComponent>();
            if (!adjComponents.Contains(mc)) adjComponents.Add(mc);
        }
        /// <summary>
        /// Starts the group with only this component's own index.
        /// </summary>
        public void InitComponentGroupIndices() {
            componentsGroupIndices = new List<int>();
            componentsGroupIndices.Add(componentIndex);
        }

        /// <summary>
        /// Transforms relative to each object's stored earlier state, unlike Transform, which
        /// builds on the current one.
        /// </summary>
        public void TransFromOld(Matrix4d T) {
            if (mesh != null) mesh.TransformFromOld(T);
            if (proxy != null) proxy.TransFromOld(T);
            if (boundingBox != null) boundingBox.TransFromOld(T);
        }

        public void Transform(Matrix4d T) {
            if (mesh != null) mesh.Transform(T);
            if (proxy != null) proxy.Transform(T);
            if (boundingBox != null) boundingBox.Transform(T);
        }
        public void Update() {
            if (mesh != null) mesh.UpdateVertexPos();
            if (proxy != null) proxy.Update();
            if (boundingBox != null) boundingBox.Update();
        }
        #endregion
    }
}
