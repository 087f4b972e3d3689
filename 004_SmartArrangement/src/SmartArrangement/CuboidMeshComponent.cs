/*
 * Wraps a graph node's mesh with placed geometry. Each constructor links the node and component
 * both ways, stores the face area on the node, moves the mesh to node.pos (unless told not to),
 * then builds an axis-aligned box that the node also receives. FindPCABoundingBox can later
 * replace that box with one oriented along the principal axes and pick a dominant axis. Move the
 * component through Transform so the mesh, the box and the node's contact slots stay together.
 */
using System;
using System.Linq;
using System.Drawing;

namespace SmartArrangement
{
    public class CuboidMeshComponent
    {
        public ComponentType type;//mesh type in segmentation
        public int index = -1;
        public string name = "Unkown";
        public MyGeometry.Mesh mesh;
        public Color color = Color.Tan;
        public ComponentGraphNode node;

        /// <summary>
        /// Two-quad box proxy, set by FindBoundingBox or FindPCABoundingBox; each call replaces it
        /// with a new object rather than updating it.
        /// </summary>
        public PolyProxy boundingBox;

        /// <summary>
        /// Y of the center of the box proxy's sixth polygon, read once at construction and only for
        /// ground-contact nodes; otherwise it stays 0, and Transform never refreshes it.
        /// </summary>
        public double groundvalue;

        public double meshFaceArea;

        /// <summary>
        /// Set only by FindPCABoundingBox: the first principal axis for elongated shapes, otherwise
        /// the third.
        /// </summary>
        public MyGeometry.Vector3d pcaLargestAxis;

        /// <summary>
        /// Keeps the given mesh and moves it in place; the area is taken before the translation,
        /// which does not change it.
        /// </summary>
        public CuboidMeshComponent(ComponentGraphNode node, MyGeometry.Mesh m)
        {
            this.node = node;
            this.mesh = m;
            this.node.cuboidMeshComponent = this;

            meshFaceArea = m.ComputeFaceArea();
            node.meshSurfaceArea = meshFaceArea;

            // The translation must come before FindBoundingBox so the box, the node's reference to
            // it and groundvalue are all in placed coordinates.
            MyGeometry.Matrix4d T = MyGeometry.Matrix4d.TranslationMatrix(node.pos);

            mesh.Transform(T);

           FindBoundingBox();

            node.boundingBox = boundingBox;
            if (node.isgroundcontact)
            {
                groundvalue = boundingBox.polygons[5].center.pos.y;

            }


        }
        public CuboidMeshComponent(ComponentGraphNode node, MyGeometry.Mesh m, bool transform)
        {
            this.node = node;
            this.mesh = m;
            this.node.cuboidMeshComponent = this;

            meshFaceArea = m.ComputeFaceArea();
            node.meshSurfaceArea = meshFaceArea;


            // With transform false the mesh is kept where it is, and the box is measured from it
            // as given.
            if (transform)
            {
                MyGeometry.Matrix4d T = MyGeometry.Matrix4d.TranslationMatrix(node.pos);

                mesh.Transform(T);
            }
            

            FindBoundingBox();

            node.boundingBox = boundingBox;
            if (node.isgroundcontact)
            {
                groundvalue = boundingBox.polygons[5].center.pos.y;

            }


        }

        /// <summary>
        /// Reads the mesh from a file, then follows the same steps as the first constructor; the
        /// node is linked only after the read succeeds.
        /// </summary>
        public CuboidMeshComponent(ComponentGraphNode node, string meshfile)
        {
            using (var reader = new System.IO.StreamReader(meshfile))
            {
                var m = new MyGeometry.Mesh(reader, false);


                this.mesh = m;
                this.node = node;
                this.node.cuboidMeshComponent = this;
                meshFaceArea = m.ComputeFaceArea();
                node.meshSurfaceArea = meshFaceArea;


                MyGeometry.Matrix4d T = MyGeometry.Matrix4d.TranslationMatrix(node.pos);

                mesh.Transform(T);

                FindBoundingBox();

                node.boundingBox = boundingBox;
                if (node.isgroundcontact)
                {
                    groundvalue = boundingBox.polygons[5].center.pos.y;

                }

                reader.Close();

            }


        }

        /// <summary>
        /// Axis-aligned box from the raw vertex array, three doubles per vertex. Example: vertices
        /// (0,0,0) and (2,1,3) give a quad at z=0 with corners (0,0,0), (0,1,0), (2,1,0), (2,0,0)
        /// and one at z=3 in the same x,y order.
        /// </summary>
        public void FindBoundingBox()
        {
            if (mesh == null) return;

            var vertexCount = mesh.VertexCount;
            // Opposite extremes as seeds let the first vertex set both bounds; with no vertices,
            // min stays above max.
            var max = new MyGeometry.Vector3d(double.MinValue, double.MinValue, double.MinValue);
            var min = new MyGeometry.Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);

            for (int i = 0, j = 0; i < vertexCount; i++, j += 3)
            {

                var v = new MyGeometry.Vector3d(mesh.VertexPos, j);
                max = MyGeometry.Vector3d.Max(max, v);
                min = MyGeometry.Vector3d.Min(min, v);
            }

            var vxy = new MyGeometry.Vector3d(min.x, max.y, min.z);
            var vyz = new MyGeometry.Vector3d(max.x, min.y, min.z);
            var vzx = new MyGeometry.Vector3d(max.x, max.y, min.z);

            var v1 = new MyGeometry.Vector3d(min.x, min.y, max.z);
            var v2 = new MyGeometry.Vector3d(min.x, max.y, max.z);
            var v3 = new MyGeometry.Vector3d(max.x, max.y, max.z);
            var v4 = new MyGeometry.Vector3d(max.x, min.y, max.z);

            var pp1 = new[]{ new Point3(min), new Point3(vxy), new Point3(vzx), new Point3(vyz) };
            var pp2 = new[]{ new Point3(v1), new Point3(v2), new Point3(v3), new Point3(v4) };
            var p2 = new Polygon(pp2);
            var p1 = new Polygon(pp1);
            // The min.z quad goes first; GetScale and groundvalue read fixed positions in the
            // proxy, so reordering corners or quads changes their results.
            boundingBox = new PolyProxy(p1, p2);

        }


        /// <summary>
        /// Oriented box: vertices are copied into an n-by-3 matrix, the analysis centers them, each
        /// vertex is projected onto three components, and the box spans the projected min and max
        /// on each. It throws when fewer than three components come back, and node.boundingBox is
        /// not reassigned here.
        /// </summary>
        public void FindPCABoundingBox()
        {
            if (mesh == null) return;

            var vertexCount = mesh.VertexCount;
            double[,] points = new double[vertexCount, 3];

            var i = 0;

            var meanX = 0.0; var meanY = 0.0; var meanZ = 0.0;

            for (int k = 0, j = 0; k < vertexCount; k++, j += 3)
            {
                points[i, 0] = mesh.VertexPos[j];
                points[i, 1] = mesh.VertexPos[j + 1];
                points[i, 2] = mesh.VertexPos[j + 2];

                meanX += points[i, 0];
                meanY += points[i, 1];
                meanZ += points[i, 2];
                i++;
            }

            meanX /= vertexCount;
            meanY /= vertexCount;
            meanZ /= vertexCount;

            var meanC = new MyGeometry.Vector3d(meanX, meanY, meanZ);

            // Create the analysis object
            var pca = new Accord.Statistics.Analysis.PrincipalComponentAnalysis(points, Accord.Statistics.Analysis.AnalysisMethod.Center);

            // Compute the principal component analysis
            pca.Compute();

            if (pca.Components.Count < 3)
            {
                Program.OutputText(" < 3 principle axies found!", true);
                throw new Exception();
            }

            var e1 = new MyGeometry.Vector3d(pca.Components[0].Eigenvector, 0).Normalize();
            var e2 = new MyGeometry.Vector3d(pca.Components[1].Eigenvector, 0).Normalize();
            var e3 = new MyGeometry.Vector3d(pca.Components[2].Eigenvector, 0).Normalize();

            // Coordinates of each vertex along e1, e2, e3, measured from the mean because the
            // analysis centers the data.
            var result = pca.Transform(points, 3);

            var maxX = double.MinValue;
            var maxY = double.MinValue;
            var maxZ = double.MinValue;
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var minZ = double.MaxValue;

            for (int k = 0, j = 0; k < vertexCount; k++, j += 3)
            {
                if (maxX < result[k, 0]) maxX = result[k, 0];
                if (minX > result[k, 0]) minX = result[k, 0];
                if (maxY < result[k, 1]) maxY = result[k, 1];
                if (minY > result[k, 1]) minY = result[k, 1];
                if (maxZ < result[k, 2]) maxZ = result[k, 2];
                if (minZ > result[k, 2]) minZ = result[k, 2];

            }

            // Range is the midpoint and scale the half extent on each axis: projections from -1 to
            // 3 give Range 1 and scale 2.
            var RangeX = (maxX + minX) / 2;
            var scaleX = (maxX - minX) / 2;

            var RangeY = (maxY + minY) / 2;
            var scaleY = (maxY - minY) / 2;

            var RangeZ = (maxZ + minZ) / 2;
            var scaleZ = (maxZ - minZ) / 2;

            // Shifting the mean by the three midpoints puts meanC at the box center.
            meanC += RangeX * e1 + RangeY * e2 + RangeZ * e3;

            var v = new MyGeometry.Vector3d(scaleX, scaleY, scaleZ);
            // v1 to v4 lie on the -e3 face and v5 to v8 on the +e3 face, each taking e1/e2 signs
            // in the order (-,-), (-,+), (+,+), (+,-).
            var v1 = meanC - v.x * e1 - v.y * e2 - v.z * e3;
            var v2 = meanC - v.x * e1 + v.y * e2 - v.z * e3;
            var v3 = meanC + v.x * e1 + v.y * e2 - v.z * e3;
            var v4 = meanC + v.x * e1 - v.y * e2 - v.z * e3;

            var v5 = meanC - v.x * e1 - v.y * e2 + v.z * e3;
            var v6 = meanC - v.x * e1 + v.y * e2 + v.z * e3;
            var v7 = meanC + v.x * e1 + v.y * e2 + v.z * e3;
            var v8 = meanC + v.x * e1 - v.y * e2 + v.z * e3;

            double a = v.x;
            double b = v.y;
            double c = v.z;

            pcaLargestAxis = e1.Normalize();

            bool longiss = false;

            // Shape test on half extents a, b, c. Example: a=2, b=0.5, c=0.4 gives k1=0.25 and
            // k2=0.8, so e1 is kept; a=1, b=0.9, c=0.1 gives k1=0.9 and xy=1.0, so e3 is used.
            var xy = (b + c) / a;
            var k1 = b / a;
            var k2 = Math.Min(b, c) / Math.Max(b, c);
            //k>0.5  identify this longis objects

            if ((k2 > 0.5 && k1 < 0.5) || xy < 0.1) longiss = true;


            if (!longiss)
            {
                pcaLargestAxis = e3.Normalize();

            }


            var pp1 = new[]{ new Point3(v1), new Point3(v2), new Point3(v3), new Point3(v4) };
            var pp2 = new[]{ new Point3(v5), new Point3(v6), new Point3(v7), new Point3(v8) };
            var p2 = new Polygon(pp2);
            var p1 = new Polygon(pp1);
            boundingBox = new PolyProxy(p1, p2);


        }

        /// <summary>
        /// Applies one matrix to the mesh, the box and the node's contact slots; node.pos and
        /// groundvalue are left unchanged.
        /// </summary>
        public void Transform(MyGeometry.Matrix4d T)
        {
            mesh.Transform(T);
            boundingBox.Transform(T);
            TransformSlots(T);
        }

        public void TransformSlots(MyGeometry.Matrix4d T)
        {
            foreach (Slot s in node.contactSlots)
            {
                s.Transform(T);
            }
        }

        /// <summary>
        /// Absolute per-axis difference between proxy points 6 and 0; without a box, returns a
        /// newly constructed Vector3d.
        /// </summary>
        public MyGeometry.Vector3d GetScale()
        {
            if (boundingBox == null) return new MyGeometry.Vector3d();
            var scale = boundingBox.points3[6].pos - boundingBox.points3[0].pos;
            return new MyGeometry.Vector3d(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z));


        }


        /// <summary>
        /// Resets every contact slot of the node; the mesh and box are not touched.
        /// </summary>
        public void ResetSlots()
        {
            foreach (Slot s in node.contactSlots)
            {
                s.Reset();
            }
        }
    }





}
