/*
 * Represents one mesh segment either as raw vertex and face arrays or as a MyGeometry.Mesh,
 * together with its boxes, adjacency, contacts, child segments and symmetry group. A segment cut
 * from a larger mesh holds its vertex positions plus original vertex and face numbers, which
 * CreateMesh(originalMesh) turns into a standalone mesh; a group segment instead merges its kids'
 * meshes with CreateMesh(). Box building prefers the mesh when present. Transform, TransFromOld
 * and Update forward to whichever of mesh, proxy and boundingBox exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartArrangement
{
    public class MeshComponent
    {
        public ComponentType type;//mesh type in segmentation
        /// <summary>
        /// Stays -1 until assigned; InitComponentGroupIndices copies whatever value it holds at
        /// call time.
        /// </summary>
        public int componentIndex = -1;
        public string name = "Unkown";
        public bool isgroundcontact;
        /// <summary>
        /// Filled as vertexPos.Length / 3 by FindBoundingBox (array path) and FindPCABoundingBox,
        /// not by the constructors.
        /// </summary>
        public int vertexCount;
        public int colorIdx = 10;
        public MyGeometry.Mesh mesh;

        public List<int> componentsGroupIndices;//for constraint of symmetry 
        public bool handled;

        /// <summary>
        /// Flat x,y,z triples; CreateMesh(originalMesh) relies on vertex k here being original
        /// vertex vertexIndex[k].
        /// </summary>
        public double[] vertexPos;
        /// <summary>
        /// Face numbers in the original mesh, not vertex indices.
        /// </summary>
        public int[] faceIndex;
        public int[] vertexIndex;

        public ComponentGraphNode node;

        public PolyProxy boundingBox;
        public PolyProxy proxy;

        public MeshComponent parent;
        public List<MeshComponent> adjComponents;
        //samll segmentation components, dont need to adj with each other
        public List<MeshComponent> kids;
        public List<MeshComponent> symmetryGroup;
        public List<Contact> contacts;

        /// <summary>
        /// create a child mesh component
        /// </summary>
        public MeshComponent(List<int> vindex, List<double> vpos, List<int> findex)
        {
            // Copies the lists into new arrays, so later list edits do not reach this component.
            vertexIndex = vindex.ToArray();
            vertexPos = vpos.ToArray();
            faceIndex = findex.ToArray();
        }

        public MeshComponent(int[] vindex, double[] vpos, int[] findex)
        {
            // Keeps the caller's arrays by reference, so the caller's later edits show up here.
            vertexIndex = vindex;
            vertexPos = vpos;
            faceIndex = findex;
        }

        public MeshComponent(MyGeometry.Mesh m)
        {
            mesh = m;
            // Builds the box at once from the mesh extremes; the raw arrays stay null.
            FindBoundingBox();
        }

        public void AddContact(Contact c)
        {
            // Creates the list on first use and ignores a contact already present.
            if (contacts == null)
            {
                contacts = new List<Contact>();
            }

            if (!contacts.Contains(c))
            {
                contacts.Add(c);
            }
        }

        /// <summary>
        /// Uses the mesh extremes when a mesh exists, otherwise scans vertexPos; with neither, it
        /// returns and the previous box is kept. The corner layout matches
        /// CuboidMeshComponent.FindBoundingBox.
        /// </summary>
        public void FindBoundingBox()
        {
            MyGeometry.Vector3d max = new MyGeometry.Vector3d(double.MinValue, double.MinValue, double.MinValue);
            MyGeometry.Vector3d min = new MyGeometry.Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);

            if (mesh != null)
            {
                max = mesh.MaxCoord();
                min = mesh.MinCoord();
            }
            else
            {
                if (vertexPos == null) return;

                vertexCount = vertexPos.Length / 3;
                for (int i = 0, j = 0; i < vertexCount; i++, j += 3)
                {
                    MyGeometry.Vector3d v = new MyGeometry.Vector3d(vertexPos, j);
                    max = MyGeometry.Vector3d.Max(max, v);
                    min = MyGeometry.Vector3d.Min(min, v);
                }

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

            boundingBox = new PolyProxy(p1, p2);

        }

        /// <summary>
        /// Same oriented-box construction as CuboidMeshComponent.FindPCABoundingBox, but it reads
        /// vertexPos, ignores mesh and picks no dominant axis; it throws when fewer than three
        /// components come back.
        /// </summary>
        public void FindPCABoundingBox()
        {
            if (vertexPos == null) return;

            vertexCount = vertexPos.Length / 3;

            double[,] rawPoints = new double[vertexCount, 3];

            var i = 0;

            var meanX = 0.0; var meanY = 0.0; var meanZ = 0.0;

            for (int k = 0, j = 0; k < vertexCount; k++, j += 3)
            {
                rawPoints[i, 0] = vertexPos[j];
                rawPoints[i, 1] = vertexPos[j + 1];
                rawPoints[i, 2] = vertexPos[j + 2];

                meanX += rawPoints[i, 0];
                meanY += rawPoints[i, 1];
                meanZ += rawPoints[i, 2];
                i++;
            }

            meanX /= vertexCount;
            meanY /= vertexCount;
            meanZ /= vertexCount;

            var meanC = new MyGeometry.Vector3d(meanX, meanY, meanZ);

            // Create the analysis object
            var pca = new Accord.Statistics.Analysis.PrincipalComponentAnalysis(rawPoints, Accord.Statistics.Analysis.AnalysisMethod.Center);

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

            var result = pca.Transform(rawPoints, 3);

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

            var RangeX = (maxX + minX) / 2;
            var scaleX = (maxX - minX) / 2;

            var RangeY = (maxY + minY) / 2;
            var scaleY = (maxY - minY) / 2;

            var RangeZ = (maxZ + minZ) / 2;
            var scaleZ = (maxZ - minZ) / 2;

            meanC += RangeX * e1 + RangeY * e2 + RangeZ * e3;

            var v = new MyGeometry.Vector3d(scaleX, scaleY, scaleZ);
            var v1 = meanC - v.x * e1 - v.y * e2 - v.z * e3;
            var v2 = meanC - v.x * e1 + v.y * e2 - v.z * e3;
            var v3 = meanC + v.x * e1 + v.y * e2 - v.z * e3;
            var v4 = meanC + v.x * e1 - v.y * e2 - v.z * e3;

            var v5 = meanC - v.x * e1 - v.y * e2 + v.z * e3;
            var v6 = meanC - v.x * e1 + v.y * e2 + v.z * e3;
            var v7 = meanC + v.x * e1 + v.y * e2 + v.z * e3;
            var v8 = meanC + v.x * e1 - v.y * e2 + v.z * e3;

            var pp1 = new[]{ new Point3(v1), new Point3(v2), new Point3(v3), new Point3(v4) };
            var pp2 = new[]{ new Point3(v5), new Point3(v6), new Point3(v7), new Point3(v8) };
            var p2 = new Polygon(pp2);
            var p1 = new Polygon(pp1);
            boundingBox = new PolyProxy(p1, p2);


        }

        /// <summary>
        /// transfer a mesh more faster
        /// </summary>
        public void CreateMesh(MyGeometry.Mesh originalMesh)
        {
            // Maps each original vertex number to its position in vertexIndex. Example:
            // vertexIndex [7,3,9] gives {7:0, 3:1, 9:2}, so original face (3,9,7) becomes (1,2,0).
            // A repeated number makes Add throw.
            var hash = new Dictionary<int, int>();

            var i = 0;
            foreach (int index in vertexIndex)
            {
                hash.Add(index, i++);
            }

            var f = new int[faceIndex.Length * 3];

            var k = 0;
            foreach (int index in faceIndex)
            {
                // Each face's three corners sit at 3*face in the original FaceIndex; a corner
                // absent from vertexIndex makes the lookup throw.
                var i2 = index * 3;
                f[k] = hash[originalMesh.FaceIndex[i2]];
                f[k + 1] = hash[originalMesh.FaceIndex[i2 + 1]];
                f[k + 2] = hash[originalMesh.FaceIndex[i2 + 2]];
                k += 3;

            }

            mesh = new MyGeometry.Mesh(vertexPos, f);

        }




        /// <summary>
        /// create meshes of every gorup componnets
        /// </summary>
        public void CreateMesh()
        {
            // Returns when a mesh already exists or kids is null; kids without a mesh are skipped,
            // so an empty or mesh-less kid list still calls Mesh.CreateMesh with no meshes.
            if (mesh != null || kids == null) return;
            List<MyGeometry.Mesh> meshes = new List<MyGeometry.Mesh>();
            foreach (MeshComponent mc in kids)
            {
                if (mc.mesh != null)
                    meshes.Add(mc.mesh);
            }
            mesh = MyGeometry.Mesh.CreateMesh(meshes);
        }



        public void AddAdjComponent(MeshComponent mc)
        {
            // Creates the list lazily and skips duplicates.
            if (adjComponents == null) adjComponents = new List<MeshComponent>();
            if (!adjComponents.Contains(mc))
                adjComponents.Add(mc);
        }


        public void InitComponentGroupIndices()
        {
            // Replaces any existing group with one holding only this component's current index.
            componentsGroupIndices = new List<int>();
            componentsGroupIndices.Add(componentIndex);
        }


        public void TransFromOld(MyGeometry.Matrix4d T)
        {
            // Each part that exists receives the matrix; null parts are skipped.
            if (mesh != null) mesh.TransformFromOld(T);
            if (proxy != null) proxy.TransFromOld(T);
            if (boundingBox != null) boundingBox.TransFromOld(T);
        }


        public void Transform(MyGeometry.Matrix4d T)
        {
            if (mesh != null) mesh.Transform(T);
            if (proxy != null) proxy.Transform(T);
            if (boundingBox != null) boundingBox.Transform(T);
        }


        public void Update()
        {
            // Refreshes each existing part's state without applying any matrix.
            if (mesh != null) mesh.UpdateVertexPos();
            if (proxy != null) proxy.Update();
            if (boundingBox != null) boundingBox.Update();
        }
    }
}
