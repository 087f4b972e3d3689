/*
 * Wraps one component mesh attached to a graph node. Each constructor links the node and this
 * object both ways and records the mesh surface area on both. It then may translate the mesh to
 * the node position, computes an axis-aligned box and hands that same box object to the node.
 * FindPCABoundingBox can later replace the box with one aligned to the principal axes and picks a
 * preferred axis. Transform moves mesh, box and the node's contact slots together so they stay
 * aligned, and ResetSlots restores the slots to their stored state.
 */
using System;
using System.Linq;
using MyGeometry;
using System.Drawing;
using Accord.Statistics.Analysis;
using System.IO;

namespace SmartArrangement {
    public class CuboidMeshComponent {
        #region fields
        /// <summary>
        /// Unit axis chosen by FindPCABoundingBox, either the first or the third principal axis; it
        /// keeps its default value until that method runs.
        /// </summary>
        public Vector3d pcaLargestAxis; // the largest axis of the pca bounding box
        public ComponentType type = ComponentType.Meta; // type of the component
        public int index = -1; // index of the component
        public string name = "Unkown";// name of the component
        public Mesh mesh = null; // the mesh
        public ComponentGraphNode node = null; // graph node
        public PolyProxy boundingBox = null; // bounding box
        public Color color = Color.Tan; // rendering color
        /// <summary>
        /// Set by the constructors to the y of the center of the box polygon at index 5, and only
        /// when node.isgroundcontact is true; otherwise it stays 0.
        /// </summary>
        public double groundvalue = 0.0; // in y axis, where should the component be sitting on if component has isgroundcontact = true
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node"></param>
        /// <param name="m"></param>
        public CuboidMeshComponent(ComponentGraphNode node, Mesh m) {
            this.node = node;
            mesh = m;
            this.node.cuboidMeshComponent = this;
            meshFaceArea = m.ComputeFaceArea(); // surface area
            this.node.meshSurfaceArea = meshFaceArea; // surface area
            // The area is taken before translating, which a pure translation does not change; the
            // box is then computed from the translated vertices, so it sits at the node position.
            Matrix4d T = Matrix4d.TranslationMatrix(node.pos);
            mesh.Transform(T);
            FindBoundingBox();
            this.node.boundingBox = boundingBox;
            if (node.isgroundcontact) groundvalue = boundingBox.polygons[5].center.pos.y;
        }
        public CuboidMeshComponent(ComponentGraphNode node, Mesh m, bool transform) {
            this.node = node;
            mesh = m;
            this.node.cuboidMeshComponent = this;
            meshFaceArea = m.ComputeFaceArea(); // surface area
            this.node.meshSurfaceArea = meshFaceArea; // surface area
            // With transform false the mesh coordinates are used as given and the box is built
            // from them directly.
            if (transform) {
                Matrix4d T = Matrix4d.TranslationMatrix(node.pos);
                mesh.Transform(T);
            }
            FindBoundingBox();
            this.node.boundingBox = boundingBox;
            if (node.isgroundcontact) groundvalue = boundingBox.polygons[5].center.pos.y;
        }
        public CuboidMeshComponent(ComponentGraphNode node, string meshfile) {
            // The file is read and closed before the node is touched, so a missing file throws
            // from StreamReader and leaves the node unchanged.
            StreamReader sr = new StreamReader(meshfile);
            Mesh m = new Mesh(sr, false);
            sr.Close();

            this.mesh = m;
            this.node = node;
            this.node.cuboidMeshComponent = this;
            meshFaceArea = m.ComputeFaceArea(); // surface area
            this.node.meshSurfaceArea = meshFaceArea; // surface area
            Matrix4d T = Matrix4d.TranslationMatrix(node.pos);
            mesh.Transform(T);
            FindBoundingBox();
            this.node.boundingBox = boundingBox;
            if (node.isgroundcontact) groundvalue = boundingBox.polygons[5].center.pos.y;
        }
        /// <summary>
        /// find bounding box for CVD
        /// </summary>
        public void FindBoundingBox() {
            // Scans the flat x,y,z vertex array in steps of three; with zero vertices the minimum
            // stays at Double.MaxValue and the maximum at Double.MinValue, giving an inverted box.
            if (mesh == null) return;
            int vcount = mesh.VertexCount;
            Vector3d MaxCoord = new Vector3d(Double.MinValue, Double.MinValue, Double.MinValue);
            Vector3d MinCoord = new Vector3d(Double.MaxValue, Double.MaxValue, Double.MaxValue);
            for (int vIdx = 0, vIdx3 = 0; vIdx < vcount; vIdx++, vIdx3 += 3) {
                Vector3d v = new Vector3d(mesh.VertexPos, vIdx3);
                MaxCoord = Vector3d.Max(MaxCoord, v);
                MinCoord = Vector3d.Min(MinCoord, v);
            }
            Vector3d v0 = new Vector3d(MinCoord.x, MaxCoord.y, MinCoord.z);
            Vector3d v1 = new Vector3d(MaxCoord.x, MinCoord.y, MinCoord.z);
            Vector3d v2 = new Vector3d(MaxCoord.x, MaxCoord.y, MinCoord.z);
            Vector3d v3 = new Vector3d(MinCoord.x, MaxCoord.y, MaxCoord.z);
            Vector3d v4 = new Vector3d(MaxCoord.x, MinCoord.y, MaxCoord.z);
            Vector3d v5 = new Vector3d(MinCoord.x, MinCoord.y, MaxCoord.z);

            // The first polygon holds the four corners at minimum z, starting at the minimum
            // corner; the second holds the four at maximum z, with the maximum corner third. For
            // min (0,0,0) and max (2,3,4) the first polygon is (0,0,0),(0,3,0),(2,3,0),(2,0,0).
            Point3[] points1 = new Point3[] { new Point3(MinCoord), new Point3(v0), new Point3(v2), new Point3(v1) };
            Point3[] points2 = new Point3[] { new Point3(v5), new Point3(v3), new Point3(MaxCoord), new Point3(v4) };
            Polygon p1 = new Polygon(points2);
            Polygon p2 = new Polygon(points1);
            boundingBox = new PolyProxy(p2, p1);
        }

        /// <summary>
        /// Fits an oriented box: vertices go into a vcount by 3 matrix, PCA on mean-centred data
        /// gives three eigenvector axes, and each vertex is projected onto them to find per-axis
        /// extents. The new box is assigned to this object only; node.boundingBox is not reassigned
        /// here.
        /// </summary>
        public void FindPCABoundingBox() {
            if (mesh == null) return;
            int vcount = mesh.VertexCount;
            double[,] vtx = new double[vcount, 3];
            int vIdx = 0;
            double avgX = 0, avgY = 0, avgZ = 0;
            for (int vIdx3 = 0; vIdx < vcount; vIdx++, vIdx3 += 3) {
                vtx[vIdx, 0] = mesh.VertexPos[vIdx3];
                vtx[vIdx, 1] = mesh.VertexPos[vIdx3 + 1];
                vtx[vIdx, 2] = mesh.VertexPos[vIdx3 + 2];
                avgX += vtx[vIdx, 0];
                avgY += vtx[vIdx, 1];
                avgZ += vtx[vIdx, 2];
            }
            avgX /= vcount;
            avgY /= vcount;
            avgZ /= vcount;
            Vector3d center = new Vector3d(avgX, avgY, avgZ);

            PrincipalComponentAnalysis pca = new PrincipalComponentAnalysis(vtx, AnalysisMethod.Center);
            pca.Compute();
            // Logs and throws when fewer than three components come back, so the three axis lines
            // below always have an index to read.
            if (pca.Components.Count < 3) {
                // ERROR!
                Program.OutputText(" < 3 principle axies found!", true);
                throw new Exception();
            }
            Vector3d axis0 = new Vector3d(pca.Components[0].Eigenvector, 0).Normalize();
            Vector3d axis1 = new Vector3d(pca.Components[1].Eigenvector, 0).Normalize();
            Vector3d axis2 = new Vector3d(pca.Components[2].Eigenvector, 0).Normalize();

            // Projected coordinates are relative to the mean, so the midpoint of each axis range
            // is added to the mean along that axis to get the box center. Example: a range of -1
            // to 3 on axis0 shifts the center by 1 along axis0, with half extent 2.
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

            // Corners p0 to p3 lie on the minus-axis2 face and p4 to p7 on the plus-axis2 face,
            // each face going round in the same order.
            Vector3d p0 = center - d.x * axis0 - d.y * axis1 - d.z * axis2;
            Vector3d p1 = center - d.x * axis0 + d.y * axis1 - d.z * axis2;
            Vector3d p2 = center + d.x * axis0 + d.y * axis1 - d.z * axis2;
            Vector3d p3 = center + d.x * axis0 - d.y * axis1 - d.z * axis2;
            Vector3d p4 = center - d.x * axis0 - d.y * axis1 + d.z * axis2;
            Vector3d p5 = center - d.x * axis0 + d.y * axis1 + d.z * axis2;
            Vector3d p6 = center + d.x * axis0 + d.y * axis1 + d.z * axis2;
            Vector3d p7 = center + d.x * axis0 - d.y * axis1 + d.z * axis2;
            double x = d.x, y = d.y, z = d.z;

            pcaLargestAxis = axis0.Normalize();
            bool chooseXAxis = false;
            // judge here
            double ratio = (y + z) / x;
            double ratio1 = y / x;
            double ratio2 = Math.Min(y, z) / Math.Max(y, z);
            // && binds tighter than ||, so axis0 is kept when y and z are within a factor of two
            // and y is under half of x, or when y+z is under a tenth of x; otherwise axis2 is
            // taken. Half extents 10,2,3 give ratios 0.5, 0.2, 0.67 and keep axis0; 10,8,1 give
            // 0.9, 0.8, 0.125 and switch to axis2.
            if (ratio2 > 0.5 && ratio1 < 0.5 || ratio < 0.1) chooseXAxis = true;
            if (!chooseXAxis) {
                pcaLargestAxis = axis2.Normalize();
            }

            Point3[] points1 = new Point3[] { new Point3(p0), new Point3(p1), new Point3(p2), new Point3(p3) };
            Point3[] points2 = new Point3[] { new Point3(p4), new Point3(p5), new Point3(p6), new Point3(p7) };
            Polygon p_1 = new Polygon(points2);
            Polygon p_2 = new Polygon(points1);
            boundingBox = new PolyProxy(p_2, p_1);
        }
        /// <summary>
        /// Applies one matrix to mesh, box and the node's slots so contact points stay on the moved
        /// geometry; the box must exist, which the constructors set when given a mesh.
        /// </summary>
        public void Transform(Matrix4d T) {
            mesh.Transform(T);
            boundingBox.Transform(T);
            TransformSlots(T);
        }
        public void TransformSlots(Matrix4d T) {
            foreach (Slot s in node.contactSlots) {
                s.Transform(T);
            }
        }
        /// <summary>
        /// Returns the per-axis absolute difference between box corners 6 and 0, so the result is
        /// non-negative whatever the corner order; returns a default vector when no box exists.
        /// </summary>
        public Vector3d GetScale() {
            if (boundingBox == null) return new Vector3d();
            Vector3d v = boundingBox.points3[6].pos - boundingBox.points3[0].pos;
            return (new Vector3d(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)));
        }
        /// <summary>
        /// Restores each slot's contact points to those stored when it was created and its center
        /// to its saved old center, and clears its used flag.
        /// </summary>
        public void ResetSlots() {
            foreach (Slot s in node.contactSlots) {
                s.Reset();
            }
        }
        /// <summary>
        /// Total face area of the mesh, set in every constructor and copied to
        /// node.meshSurfaceArea.
        /// </summary>
        public double meshFaceArea = 0;
    }
}
