using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SmartArrangement;

namespace MyGeometry
{
    /// <summary>
    /// Triangle mesh kept in flat arrays: VertexPos holds x,y,z per vertex (vertex i starts at
    /// 3*i), FaceIndex three vertex indices per triangle, VertexNormal and FaceNormal unit normals
    /// in the same layout, DualVertexPos one centroid per face. A copy of the positions taken at
    /// construction is kept as the rest state that TransformFromOld maps.
    /// </summary>
    public class Mesh
    {
        public double[] VertexPos;
        public int[] FaceIndex;
        public double[] VertexNormal;
        public double[] FaceNormal;
        public double[] DualVertexPos;
        /// <summary>
        /// Per-vertex selection flag: 0 unselected, 1 handle vertex, other values pick a colour.
        /// </summary>
        public byte[] Flag;
        public int[][] AdjVV;
        public int[][] AdjVF;
        public LocalFrame[] local_frames = null;
        /// <summary>
        /// Cached convex hull volume; 0 means not computed yet.
        /// </summary>
        public double vol = 0;

        private double[] oldVertexPos;

        public int VertexCount { get { return VertexPos.Length / 3; } }
        public int FaceCount { get { return FaceIndex.Length / 3; } }

        #region constructors
        /// <summary>
        /// Keeps the given arrays (no copy): x,y,z per vertex and three indices per triangle.
        /// </summary>
        public Mesh(double[] vertexPos, int[] faceIndex)
        {
            Init(vertexPos, faceIndex);
        }

        public Mesh(List<double> vertexPos, List<int> faceIndex)
        {
            Init(vertexPos.ToArray(), faceIndex.ToArray());
        }

        /// <summary>
        /// Same as Mesh(vertexPos, faceIndex); the flag (always true at the call sites, which read
        /// binary caches) does not change the geometry.
        /// </summary>
        public Mesh(List<double> vertexPos, List<int> faceIndex, bool fromCache)
            : this(vertexPos, faceIndex)
        {
        }

        /// <summary>
        /// ArrayLists of boxed coordinates and boxed vertex indices (Polyhedron.GetMesh).
        /// </summary>
        public Mesh(ArrayList vertexPos, ArrayList faceIndex)
        {
            double[] pos = new double[vertexPos.Count];
            for (int i = 0; i < pos.Length; i++) pos[i] = Convert.ToDouble(vertexPos[i]);
            int[] index = new int[faceIndex.Count];
            for (int i = 0; i < index.Length; i++) index[i] = Convert.ToInt32(faceIndex[i]);
            Init(pos, index);
        }

        /// <summary>
        /// Reads an ASCII .obj file; the flag (always false at the call sites) does not change
        /// what is read.
        /// </summary>
        public Mesh(StreamReader sr, bool flag)
            : this(sr, "obj")
        {
        }

        /// <summary>
        /// Reads an ASCII mesh; ext is the file extension ("obj", "off" or "ply", with or without
        /// the dot, any case). Polygons with more than three vertices are fan-triangulated.
        /// </summary>
        public Mesh(StreamReader sr, string ext)
        {
            List<double> pos = new List<double>();
            List<int> index = new List<int>();
            switch (ext.TrimStart('.').ToLowerInvariant())
            {
                case "obj": ReadObj(sr, pos, index); break;
                case "off": ReadOff(sr, pos, index); break;
                case "ply": ReadPly(sr, pos, index); break;
                default: throw new NotSupportedException("Unknown mesh file type: " + ext);
            }
            Init(pos.ToArray(), index.ToArray());
        }

        /// <summary>
        /// Deep copy; the copy's rest state is its current positions.
        /// </summary>
        public Mesh(Mesh m)
        {
            VertexPos = (double[])m.VertexPos.Clone();
            FaceIndex = (int[])m.FaceIndex.Clone();
            VertexNormal = (double[])m.VertexNormal.Clone();
            FaceNormal = (double[])m.FaceNormal.Clone();
            DualVertexPos = (double[])m.DualVertexPos.Clone();
            Flag = (byte[])m.Flag.Clone();
            AdjVV = CloneJagged(m.AdjVV);
            AdjVF = CloneJagged(m.AdjVF);
            if (m.local_frames != null)
            {
                local_frames = new LocalFrame[m.local_frames.Length];
                for (int i = 0; i < local_frames.Length; i++)
                    local_frames[i] = (LocalFrame)m.local_frames[i].Clone();
            }
            vol = m.vol;
            oldVertexPos = (double[])VertexPos.Clone();
        }

        /// <summary>
        /// Merges the meshes into one, shifting each mesh's face indices by the vertices before it.
        /// </summary>
        public static Mesh CreateMesh(List<Mesh> meshes)
        {
            int nv = 0, nf = 0;
            foreach (Mesh m in meshes)
            {
                nv += m.VertexPos.Length;
                nf += m.FaceIndex.Length;
            }
            double[] pos = new double[nv];
            int[] index = new int[nf];
            int pv = 0, pf = 0;
            foreach (Mesh m in meshes)
            {
                int offset = pv / 3;
                Array.Copy(m.VertexPos, 0, pos, pv, m.VertexPos.Length);
                for (int i = 0; i < m.FaceIndex.Length; i++)
                    index[pf + i] = m.FaceIndex[i] + offset;
                pv += m.VertexPos.Length;
                pf += m.FaceIndex.Length;
            }
            return new Mesh(pos, index);
        }

        private void Init(double[] vertexPos, int[] faceIndex)
        {
            if (vertexPos.Length % 3 != 0)
                throw new InvalidDataException("Vertex positions are not x,y,z triples.");
            if (faceIndex.Length % 3 != 0)
                throw new InvalidDataException("Face indices are not triangles.");
            int nv = vertexPos.Length / 3;
            foreach (int v in faceIndex)
                if (v < 0 || v >= nv)
                    throw new InvalidDataException("Face index " + v + " is out of range (" + nv + " vertices).");

            VertexPos = vertexPos;
            FaceIndex = faceIndex;
            Flag = new byte[nv];
            oldVertexPos = (double[])vertexPos.Clone();
            BuildAdjacency();
            ComputeNormals();
        }

        private static int[][] CloneJagged(int[][] a)
        {
            int[][] b = new int[a.Length][];
            for (int i = 0; i < a.Length; i++) b[i] = (int[])a[i].Clone();
            return b;
        }

        /// <summary>
        /// AdjVV: sorted distinct neighbours of each vertex; AdjVF: the faces around each vertex.
        /// </summary>
        private void BuildAdjacency()
        {
            int nv = VertexCount;
            List<int>[] vv = new List<int>[nv];
            List<int>[] vf = new List<int>[nv];
            for (int i = 0; i < nv; i++)
            {
                vv[i] = new List<int>();
                vf[i] = new List<int>();
            }
            for (int f = 0, ind = 0; f < FaceCount; f++, ind += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = FaceIndex[ind + k];
                    int b = FaceIndex[ind + (k + 1) % 3];
                    vf[a].Add(f);
                    if (a == b) continue;
                    if (!vv[a].Contains(b)) vv[a].Add(b);
                    if (!vv[b].Contains(a)) vv[b].Add(a);
                }
            }
            AdjVV = new int[nv][];
            AdjVF = new int[nv][];
            for (int i = 0; i < nv; i++)
            {
                vv[i].Sort();
                AdjVV[i] = vv[i].ToArray();
                AdjVF[i] = vf[i].ToArray();
            }
        }
        #endregion

        #region file input and output
        private static double ParseDouble(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string[] Tokens(string line)
        {
            return line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Adds the polygon as a fan of triangles around its first vertex.
        /// </summary>
        private static void AddPolygon(List<int> index, List<int> poly)
        {
            for (int i = 1; i + 1 < poly.Count; i++)
            {
                index.Add(poly[0]);
                index.Add(poly[i]);
                index.Add(poly[i + 1]);
            }
        }

        /// <summary>
        /// "v x y z" and "f a b c ..." lines (a may be a, a/t, a//n or a/t/n; negative indices count
        /// back from the last vertex); all other lines are skipped.
        /// </summary>
        private static void ReadObj(StreamReader sr, List<double> pos, List<int> index)
        {
            string line;
            List<int> poly = new List<int>();
            while ((line = sr.ReadLine()) != null)
            {
                string[] t = Tokens(line);
                if (t.Length == 0) continue;
                if (t[0] == "v")
                {
                    if (t.Length < 4) throw new InvalidDataException("Bad vertex line: " + line);
                    pos.Add(ParseDouble(t[1]));
                    pos.Add(ParseDouble(t[2]));
                    pos.Add(ParseDouble(t[3]));
                }
                else if (t[0] == "f")
                {
                    poly.Clear();
                    for (int i = 1; i < t.Length; i++)
                    {
                        int v = int.Parse(t[i].Split('/')[0], CultureInfo.InvariantCulture);
                        poly.Add(v < 0 ? pos.Count / 3 + v : v - 1);
                    }
                    AddPolygon(index, poly);
                }
            }
        }

        /// <summary>
        /// Lines left after '#' comments and blank lines are removed.
        /// </summary>
        private static List<string[]> DataLines(StreamReader sr)
        {
            List<string[]> lines = new List<string[]>();
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                string[] t = Tokens(line);
                if (t.Length > 0) lines.Add(t);
            }
            return lines;
        }

        /// <summary>
        /// OFF header (OFF, COFF, NOFF, ...), "nv nf ne" (also on the header line), nv vertex lines
        /// and nf face lines "n i0 ... i(n-1)" with optional colour values after the indices.
        /// </summary>
        private static void ReadOff(StreamReader sr, List<double> pos, List<int> index)
        {
            List<string[]> lines = DataLines(sr);
            if (lines.Count == 0 || !lines[0][0].EndsWith("OFF", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Missing OFF header.");
            int li = 1;
            string[] counts = lines[0];
            int ci = 1;
            if (counts.Length < 3)
            {
                counts = lines[li++];
                ci = 0;
            }
            int nv = int.Parse(counts[ci], CultureInfo.InvariantCulture);
            int nf = int.Parse(counts[ci + 1], CultureInfo.InvariantCulture);
            for (int i = 0; i < nv; i++, li++)
            {
                string[] t = lines[li];
                pos.Add(ParseDouble(t[0]));
                pos.Add(ParseDouble(t[1]));
                pos.Add(ParseDouble(t[2]));
            }
            List<int> poly = new List<int>();
            for (int i = 0; i < nf; i++, li++)
            {
                string[] t = lines[li];
                int n = int.Parse(t[0], CultureInfo.InvariantCulture);
                poly.Clear();
                for (int k = 1; k <= n; k++) poly.Add(int.Parse(t[k], CultureInfo.InvariantCulture));
                AddPolygon(index, poly);
            }
        }

        /// <summary>
        /// ASCII PLY: vertex x, y, z properties and the face list property (vertex_indices or
        /// vertex_index); other elements and properties are skipped.
        /// </summary>
        private static void ReadPly(StreamReader sr, List<double> pos, List<int> index)
        {
            string line = sr.ReadLine();
            if (line == null || line.Trim() != "ply")
                throw new InvalidDataException("Missing ply header.");

            // Each element: name, count, and its properties (name, is a list).
            List<string> names = new List<string>();
            List<int> sizes = new List<int>();
            List<List<KeyValuePair<string, bool>>> props = new List<List<KeyValuePair<string, bool>>>();
            while ((line = sr.ReadLine()) != null)
            {
                string[] t = Tokens(line);
                if (t.Length == 0) continue;
                if (t[0] == "end_header") break;
                if (t[0] == "format" && t[1] != "ascii")
                    throw new NotSupportedException("Only ASCII ply files are read, not " + t[1] + ".");
                if (t[0] == "element")
                {
                    names.Add(t[1]);
                    sizes.Add(int.Parse(t[2], CultureInfo.InvariantCulture));
                    props.Add(new List<KeyValuePair<string, bool>>());
                }
                else if (t[0] == "property" && props.Count > 0)
                {
                    bool isList = t[1] == "list";
                    props[props.Count - 1].Add(new KeyValuePair<string, bool>(t[t.Length - 1], isList));
                }
            }

            List<int> poly = new List<int>();
            for (int e = 0; e < names.Count; e++)
            {
                for (int r = 0; r < sizes[e]; r++)
                {
                    line = sr.ReadLine();
                    if (line == null) throw new InvalidDataException("Unexpected end of ply data.");
                    string[] t = Tokens(line);
                    if (t.Length == 0) { r--; continue; }
                    double x = 0, y = 0, z = 0;
                    poly.Clear();
                    int ti = 0;
                    foreach (KeyValuePair<string, bool> p in props[e])
                    {
                        if (p.Value)
                        {
                            int n = int.Parse(t[ti++], CultureInfo.InvariantCulture);
                            bool indices = names[e] == "face" && (p.Key == "vertex_indices" || p.Key == "vertex_index");
                            for (int k = 0; k < n; k++, ti++)
                                if (indices) poly.Add(int.Parse(t[ti], CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            if (names[e] == "vertex")
                            {
                                if (p.Key == "x") x = ParseDouble(t[ti]);
                                else if (p.Key == "y") y = ParseDouble(t[ti]);
                                else if (p.Key == "z") z = ParseDouble(t[ti]);
                            }
                            ti++;
                        }
                    }
                    if (names[e] == "vertex")
                    {
                        pos.Add(x); pos.Add(y); pos.Add(z);
                    }
                    else if (names[e] == "face")
                        AddPolygon(index, poly);
                }
            }
        }

        /// <summary>
        /// Writes OBJ text: "v x y z" per vertex, then "f i j k" per triangle, 1-based. The writer
        /// is left open.
        /// </summary>
        public void Write(StreamWriter sw)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            for (int i = 0; i < VertexPos.Length; i += 3)
                sw.WriteLine("v " + VertexPos[i].ToString("R", ci) + " " + VertexPos[i + 1].ToString("R", ci) + " " + VertexPos[i + 2].ToString("R", ci));
            for (int i = 0; i < FaceIndex.Length; i += 3)
                sw.WriteLine("f " + (FaceIndex[i] + 1) + " " + (FaceIndex[i + 1] + 1) + " " + (FaceIndex[i + 2] + 1));
        }
        #endregion

        #region normals, areas and bounds
        /// <summary>
        /// Unit face normals (right-hand rule over the triangle's vertex order). The face
        /// centroids in DualVertexPos are refreshed too, as both follow the vertex positions.
        /// </summary>
        public void ComputeFaceNormal()
        {
            if (FaceNormal == null || FaceNormal.Length != FaceIndex.Length) FaceNormal = new double[FaceIndex.Length];
            if (DualVertexPos == null || DualVertexPos.Length != FaceIndex.Length) DualVertexPos = new double[FaceIndex.Length];
            for (int ind = 0; ind < FaceIndex.Length; ind += 3)
            {
                Vector3d v0 = new Vector3d(VertexPos, FaceIndex[ind] * 3);
                Vector3d v1 = new Vector3d(VertexPos, FaceIndex[ind + 1] * 3);
                Vector3d v2 = new Vector3d(VertexPos, FaceIndex[ind + 2] * 3);
                Vector3d n = (v1 - v0).Cross(v2 - v0);
                double len = n.Length();
                if (len > 0) n = n / len;
                FaceNormal[ind] = n.x;
                FaceNormal[ind + 1] = n.y;
                FaceNormal[ind + 2] = n.z;
                Vector3d c = (v0 + v1 + v2) / 3.0;
                DualVertexPos[ind] = c.x;
                DualVertexPos[ind + 1] = c.y;
                DualVertexPos[ind + 2] = c.z;
            }
        }

        /// <summary>
        /// Unit vertex normals from FaceNormal, each face weighted by its corner angle at the
        /// vertex (so how a face is split into triangles does not tilt the normal).
        /// </summary>
        public void ComputeVertexNormal()
        {
            double[] sum = new double[VertexPos.Length];
            for (int ind = 0; ind < FaceIndex.Length; ind += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = FaceIndex[ind + k];
                    Vector3d p = new Vector3d(VertexPos, a * 3);
                    Vector3d e1 = new Vector3d(VertexPos, FaceIndex[ind + (k + 1) % 3] * 3) - p;
                    Vector3d e2 = new Vector3d(VertexPos, FaceIndex[ind + (k + 2) % 3] * 3) - p;
                    double l = e1.Length() * e2.Length();
                    if (l == 0) continue;
                    double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, e1.Dot(e2) / l)));
                    sum[a * 3] += angle * FaceNormal[ind];
                    sum[a * 3 + 1] += angle * FaceNormal[ind + 1];
                    sum[a * 3 + 2] += angle * FaceNormal[ind + 2];
                }
            }
            for (int i = 0; i < sum.Length; i += 3)
            {
                double len = Math.Sqrt(sum[i] * sum[i] + sum[i + 1] * sum[i + 1] + sum[i + 2] * sum[i + 2]);
                if (len == 0) continue;
                sum[i] /= len;
                sum[i + 1] /= len;
                sum[i + 2] /= len;
            }
            VertexNormal = sum;
        }

        public void ComputeNormals()
        {
            ComputeFaceNormal();
            ComputeVertexNormal();
        }

        /// <summary>
        /// Area of face i.
        /// </summary>
        public double ComputeFaceArea(int i)
        {
            int ind = i * 3;
            Vector3d v0 = new Vector3d(VertexPos, FaceIndex[ind] * 3);
            Vector3d v1 = new Vector3d(VertexPos, FaceIndex[ind + 1] * 3);
            Vector3d v2 = new Vector3d(VertexPos, FaceIndex[ind + 2] * 3);
            return (v1 - v0).Cross(v2 - v0).Length() / 2.0;
        }

        /// <summary>
        /// Total surface area.
        /// </summary>
        public double ComputeFaceArea()
        {
            double area = 0;
            for (int i = 0; i < FaceCount; i++) area += ComputeFaceArea(i);
            return area;
        }

        public Vector3d MinCoord()
        {
            Vector3d m = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            for (int i = 0; i < VertexPos.Length; i += 3)
                m = Vector3d.Min(m, new Vector3d(VertexPos, i));
            return m;
        }

        public Vector3d MaxCoord()
        {
            Vector3d m = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            for (int i = 0; i < VertexPos.Length; i += 3)
                m = Vector3d.Max(m, new Vector3d(VertexPos, i));
            return m;
        }

        /// <summary>
        /// Per vertex: N the unit vertex normal, b1 the unit edge direction to the first neighbour
        /// projected into the tangent plane (any tangent if that is degenerate), b2 = N x b1. The
        /// frames' old_ copies are set to the same axes.
        /// </summary>
        public void InitLocalFrames()
        {
            int nv = VertexCount;
            local_frames = new LocalFrame[nv];
            for (int i = 0; i < nv; i++)
            {
                Vector3d n = new Vector3d(VertexNormal, i * 3);
                double nl = n.Length();
                n = nl > 0 ? n / nl : new Vector3d(0, 0, 1);

                Vector3d b1 = new Vector3d();
                if (AdjVV[i].Length > 0)
                {
                    Vector3d e = new Vector3d(VertexPos, AdjVV[i][0] * 3) - new Vector3d(VertexPos, i * 3);
                    b1 = e - e.Dot(n) * n;
                }
                if (b1.Length() < 1e-12)
                {
                    Vector3d a = Math.Abs(n.x) < 0.9 ? new Vector3d(1, 0, 0) : new Vector3d(0, 1, 0);
                    b1 = a - a.Dot(n) * n;
                }
                b1 = b1.Normalize();

                LocalFrame frame = new LocalFrame();
                frame.N = n;
                frame.b1 = b1;
                frame.b2 = n.Cross(b1).Normalize();
                frame.Copy();
                local_frames[i] = frame;
            }
        }
        #endregion

        #region transformations
        /// <summary>
        /// Applies tran to the current positions (as points, w = 1) and recomputes the normals.
        /// The stored rest positions are left as they are.
        /// </summary>
        public void Transform(Matrix4d tran)
        {
            for (int i = 0; i < VertexPos.Length; i += 3)
                SetPos(VertexPos, i, tran * new Vector4d(new Vector3d(VertexPos, i), 1));
            ComputeNormals();
        }

        /// <summary>
        /// Applies tran about c, like PolyProxy.Transform(tran, c): the offset from c is mapped with
        /// w = 0, so only the linear part of tran acts, and c is added back.
        /// </summary>
        public void Transform(Matrix4d tran, Vector3d c)
        {
            for (int i = 0; i < VertexPos.Length; i += 3)
            {
                Vector4d d = tran * new Vector4d(new Vector3d(VertexPos, i) - c, 0);
                SetPos(VertexPos, i, new Vector4d(d.XYZ() + c, 1));
            }
            ComputeNormals();
        }

        /// <summary>
        /// Sets the current positions to tran applied to the rest positions stored at construction,
        /// so repeated calls (e.g. from a track bar) do not compound.
        /// </summary>
        public void TransformFromOld(Matrix4d tran)
        {
            for (int i = 0; i < VertexPos.Length; i += 3)
                SetPos(VertexPos, i, tran * new Vector4d(new Vector3d(oldVertexPos, i), 1));
            ComputeNormals();
        }

        /// <summary>
        /// Takes the current positions as the rest positions that TransformFromOld maps.
        /// </summary>
        public void UpdateVertexPos()
        {
            oldVertexPos = (double[])VertexPos.Clone();
        }

        /// <summary>
        /// Translates the mesh so that its bounding-box centre is at the origin.
        /// </summary>
        public void MoveToCenter()
        {
            Vector3d c = (MinCoord() + MaxCoord()) / 2.0;
            for (int i = 0; i < VertexPos.Length; i += 3)
            {
                VertexPos[i] -= c.x;
                VertexPos[i + 1] -= c.y;
                VertexPos[i + 2] -= c.z;
            }
            ComputeFaceNormal();
        }

        private static void SetPos(double[] pos, int i, Vector4d p)
        {
            pos[i] = p.x;
            pos[i + 1] = p.y;
            pos[i + 2] = p.z;
        }
        #endregion
    }
}
