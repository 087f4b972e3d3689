/*
 * Checks the geometry library on its own: meshes read from in-memory OBJ and OFF text, a mesh
 * written and read back, matrix products and inverses, and the trackball's rotation. Each test
 * builds its own objects, so this class shares no state and sits outside the "Program" collection.
 */
using System;
using System.IO;
using MyGeometry;
using Xunit;

namespace SmartArrangement.Tests
{
    /// <summary>
    /// The geometry every job rests on: mesh reading and writing, matrices, the trackball.
    /// </summary>
    public class GeometryTests
    {
        // A unit cube: 8 vertices, 6 quads (12 triangles once split).
        const string CubeObj = "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\nv 0 1 1\n" +
            "f 1 4 3 2\nf 5 6 7 8\nf 1 2 6 5\nf 2 3 7 6\nf 3 4 8 7\nf 4 1 5 8\n";
        /// <summary>
        /// OFF header: 4 vertices, 4 faces, 0 edges; each face line begins with its vertex count 3
        /// and uses 0-based indices.
        /// </summary>
        const string TetraOff = "OFF\n4 4 0\n0 0 0\n1 0 0\n0 1 0\n0 0 1\n3 0 2 1\n3 0 1 3\n3 0 3 2\n3 1 2 3\n";

        /// <summary>
        /// The extension string picks the parser; the text is turned into ASCII bytes and read from
        /// memory.
        /// </summary>
        static Mesh Read(string text, string ext)
        {
            using (StreamReader sr = new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(text))))
                return new Mesh(sr, ext);
        }

        [Fact]
        public void ObjCubeReadsWithAdjacencyAndOutwardNormals()
        {
            Mesh m = Read(CubeObj, "obj");
            Assert.Equal(8, m.VertexCount);
            // Six quads each split into two triangles give 12 faces.
            Assert.Equal(12, m.FaceCount);
            // each cube corner touches three edges of the cube and some diagonals
            Assert.Contains(1, m.AdjVV[0]);
            Assert.Contains(3, m.AdjVV[0]);
            Assert.Contains(4, m.AdjVV[0]);
            Assert.DoesNotContain(6, m.AdjVV[0]);
            // Each triangle appears in the face lists of its three vertices, so 12 faces give 36
            // entries.
            Assert.Equal(m.FaceCount * 3, Sum(m.AdjVF));
            // the first triangle lies in z = 0 and faces down, away from the cube
            Assert.Equal(-1, m.FaceNormal[2], 9);
            // The normals are packed as x, y, z per vertex, so offset 18 is vertex 6 at (1,1,1),
            // whose outward normal is positive on every axis.
            Vector3d corner = new Vector3d(m.VertexNormal, 6 * 3);
            Assert.True(corner.x > 0 && corner.y > 0 && corner.z > 0);
            Assert.Equal(6, m.ComputeFaceArea(), 9);
        }

        [Fact]
        public void OffTetrahedronReads()
        {
            Mesh m = Read(TetraOff, "off");
            Assert.Equal(4, m.VertexCount);
            Assert.Equal(4, m.FaceCount);
            Assert.Equal(3, m.AdjVV[0].Length);
            // The corner tetrahedron's volume is 1 * 1 * 1 / 6.
            Assert.Equal(1.0 / 6, new ConvexHull(m).Volume, 9);
        }

        [Fact]
        public void WrittenMeshReadsBackTheSame()
        {
            Mesh m = Read(CubeObj, "obj");
            // Moves the cube's minimum corner from the origin to (0.5, -2, 3), where the read-back
            // mesh's minimum must lie.
            m.Transform(Matrix4d.TranslationMatrix(new Vector3d(0.5, -2, 3)));
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            m.Write(sw);
            sw.Flush();
            ms.Position = 0;
            Mesh back = new Mesh(new StreamReader(ms), "obj");
            Assert.Equal(m.FaceIndex, back.FaceIndex);
            Assert.Equal(m.VertexPos, back.VertexPos);
            Assert.Equal(new Vector3d(0.5, -2, 3).ToArray(), back.MinCoord().ToArray());
        }

        [Fact]
        public void Matrix4dComposesAndInverts()
        {
            // T * R applies the rotation first: a quarter turn about z sends (1,0,0) to (0,1,0),
            // and the translation then gives (1,3,3).
            Matrix4d m = Matrix4d.TranslationMatrix(new Vector3d(1, 2, 3)) * Matrix4d.RotationMatrix(new Vector3d(0, 0, 1), Math.PI / 2);
            Vector3d p = (m * new Vector4d(new Vector3d(1, 0, 0), 1)).XYZ();
            AssertNear(new Vector3d(1, 3, 3), p);
            AssertNear(new Vector3d(1, 0, 0), (m.Inverse() * new Vector4d(p, 1)).XYZ());
            // row-major: the translation is the last column, the fourth entry of each of the first rows
            double[] a = m.ToArray();
            Assert.Equal(new double[] { 1, 2, 3 }, new[] { a[3], a[7], a[11] });
        }

        [Fact]
        public void TrackballDragGivesARotation()
        {
            // Click at (100, 100), then drag 50 pixels to the right, inside the 200 by 200 bounds.
            Trackball ball = new Trackball(100, 100);
            ball.SetBounds(200, 200);
            ball.Click(new Vector2d(100, 100), Trackball.MotionType.Rotation);
            ball.Drag(new Vector2d(150, 100));
            Matrix4d r = ball.GetMatrix();
            // orthonormal, determinant +1, and it turns about the y axis (a horizontal drag)
            Matrix3d r3 = r.ToMatrix3d();
            Vector3d x = r3 * new Vector3d(1, 0, 0), y = r3 * new Vector3d(0, 1, 0), z = r3 * new Vector3d(0, 0, 1);
            Assert.Equal(1, x.Length(), 9);
            Assert.Equal(0, x.Dot(z), 9);
            Assert.Equal(1, x.Cross(y).Dot(z), 9);
            AssertNear(new Vector3d(0, 1, 0), r3 * new Vector3d(0, 1, 0));
            // Turning about y tips the z axis toward +x.
            Assert.True((r3 * new Vector3d(0, 0, 1)).x > 0.1);
            ball.End();
            // After End, the matrix GetMatrix gives leaves (0,0,1) where it was.
            AssertNear(new Vector3d(0, 0, 1), (ball.GetMatrix() * new Vector4d(new Vector3d(0, 0, 1), 1)).XYZ());
        }

        static int Sum(int[][] lists)
        {
            int n = 0;
            foreach (int[] l in lists) n += l.Length;
            return n;
        }

        static void AssertNear(Vector3d expected, Vector3d actual)
        {
            // The failure message shows both vectors.
            Assert.True((expected - actual).Length() < 1e-9, expected + " != " + actual);
        }
    }
}
