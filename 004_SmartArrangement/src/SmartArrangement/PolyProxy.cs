/*
 * Models a 3D proxy shape made of a bottom polygon, a top polygon with matching vertex order, and
 * one quad side face per bottom edge, together with 2D image points for the same corners.
 * polygons[0] is the bottom, polygons[1] the top and polygons[2..] the sides, and the faces hold
 * the same Point3 objects as points3, so moving a point moves every face that uses it. Each
 * transform rewrites points3 and then calls Compute3DInfo, which refreshes the center, outward
 * face normals, local-frame extents, cylinder values and per-vertex normals. Update3DPos records a
 * baseline that TransFromOld reapplies matrices from, and Clone deep-copies the shape while
 * keeping that sharing between faces and points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using Emgu.CV;
using System.Drawing;

namespace SmartArrangement
{
    public class PolyProxy : ICloneable, IComparable<PolyProxy>
    {
        #region attributes
        public List<PolyProxy> mirrorsymmetry = new List<PolyProxy>();
        public List<Symmetry> symmelement = new List<Symmetry>();
        public int groupindex = -1;
        public int index = -1;
        public int segindex = -1;
        public int refindex = -1;
        public int tmpindex = -1;
        public List<int> enclosingindex;
        public List<Vector2d> srctxtpos;
        public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();
        public Mesh mesh;
        public ProxyType type;
        public bool isfixed;
        public bool deleted;
        public bool occuluded;
        public PolyProxy jointproxy; //if not null, the proxy's relation will be identical to that of the jointproxy
        public List<Symmetry> symmplanes;
        public bool isjointhoster;
        public LineSegment jointline;
        /// <summary>
        /// Stays -1 until ComputeVolume runs.
        /// </summary>
        public double volume = -1;
        public bool excluedforpropagation;
        public int maxlevel;
        public List<PolyProxy> kids;
        public int level;
        public double fittingcost;
        public CoordinateFrame frame;
        public RotationMetaphor rotationmetaphor;
        /// <summary>
        /// Order matters throughout: 0 bottom, 1 top, then side faces in the order built by the
        /// constructor or Build.
        /// </summary>
        public List<Polygon> polygons = new List<Polygon>();
        public List<Polygon> bendingslices;
        public List<PolyProxy> slicingboxes;
        public List<Point2> points = new List<Point2>();
        /// <summary>
        /// Bottom corners first, then top corners in the same order; the faces reference these same
        /// objects.
        /// </summary>
        public List<Point3> points3 = new List<Point3>();
        /// <summary>
        /// Extents along the local frame's axes, set by Compute3DInfo; Contains compares against
        /// half of each.
        /// </summary>
        public double xlen, ylen, zlen;
        public Vector2d[] vps;
        public Hull convexhull;
        public int attachindex, prevattachindex;
        public bool visited;
        /// <summary>
        /// Sort key used by CompareTo.
        /// </summary>
        public double depth;
        /// <summary>
        /// Half of each local extent, set by Compute3DInfo.
        /// </summary>
        public Vector3d scale;
        public Vector3d cylindicalScale;
        public Vector3d cylindicalAxis;
        public double cylindicalRadius;
        public Point3 center;
        public Point2 center2;
        public List<int> hexagonindice;
        public List<Polygon> txtquads;
        public List<LineSegment> enclosingimglines;
        public Quad srcenclosingtxtquad;
        public Quad tarenclosingtxtquad;
        public List<Point[]> objprofile;
        public PolyProxy onproxy;
        public Polygon attachingFace;
        public List<PolyProxy> onobjects;
        
        #endregion

        #region methods
        /// <summary>
        /// Pairs side face i with side face i + n, the face n positions further round, and places a
        /// plane halfway between their centers with the first face's normal. Example: a box has 4
        /// bottom vertices, so n = 2 and the pairs are (2, 4) and (3, 5). With an odd vertex count
        /// the list is left empty.
        /// </summary>
        public void ComputeSymmetryPlanes()
        {
            symmplanes = new List<Symmetry>();
            Polygon bot = polygons[0];
            int nVertices = bot.points3.Count;
            if (nVertices % 2 != 0)
            {
                Console.WriteLine("no mirror symmetry palnes for this proxy!");
                return;
            }
            int n = nVertices / 2;
            for (int i = 0; i < n; i++)
            {
                int bi = i+2;
                int ti = bi + n;
                Polygon p1 = polygons[bi];
                Polygon p2 = polygons[ti];
                Symmetry plane = new Symmetry((p2.center.pos + p1.center.pos) / 2, p1.normal);
                symmplanes.Add(plane);
            }
        }

        /// <summary>
        /// Applies tran about c. Both pp and cc have w = 1, so their difference has w = 0 and any
        /// translation part of tran drops out; only its linear part acts around c.
        /// </summary>
        public void Transform(Matrix4d tran, Vector3d c)
        {
            Vector4d cc = new Vector4d(c, 1);
            for (int i = 0; i < points3.Count; i++)
            {
                Vector3d p = points3[i].pos;
                Vector4d pp = new Vector4d(p, 1);
                pp = tran * (pp - cc) + cc;
                // The Point3 objects themselves stay the same, so every polygon holding them sees
                // the new position.
                points3[i].pos[0] = pp.x;
                points3[i].pos[1] = pp.y;
                points3[i].pos[2] = pp.z;
            }
            Compute3DInfo();
        }

        /// <summary>
        /// The frame is not moved here, so Compute3DInfo measures the new extents in the existing
        /// frame.
        /// </summary>
        public void Transform(Matrix4d tran)
        {
            for (int i = 0; i < points3.Count; i++) 
            {
                Vector3d p = points3[i].pos;
                Vector4d pp = new Vector4d(p, 1);
                pp = tran * pp;
                points3[i].pos[0] = pp.x;
                points3[i].pos[1] = pp.y;
                points3[i].pos[2] = pp.z;
            }
            Compute3DInfo();
        }

        /// <summary>
        /// Starts from oldpos rather than pos, so calling it again with another matrix replaces the
        /// earlier result instead of adding to it.
        /// </summary>
        public void TransFromOld(Matrix4d tran, Vector3d c)
        {
            Vector4d cc = new Vector4d(c, 1);
            for (int i = 0; i < points3.Count; i++)
            {
                Vector3d p = points3[i].oldpos;
                Vector4d pp = new Vector4d(p, 1);
                pp = tran * (pp - cc) + cc;
                points3[i].pos[0] = pp.x;
                points3[i].pos[1] = pp.y;
                points3[i].pos[2] = pp.z;
            }
            Compute3DInfo();
        }

        public void TransFromOld(Matrix4d tran)
        {
            for (int i = 0; i < points3.Count; i++)
            {
                Vector3d p = points3[i].oldpos;
                Vector4d pp = new Vector4d(p, 1);
                pp = tran * pp;
                points3[i].pos[0] = pp.x;
                points3[i].pos[1] = pp.y;
                points3[i].pos[2] = pp.z;
            }
            // Unlike the other transform overloads, this one also moves the frame, from its own
            // stored baseline.
            frame.TransformOld(tran);
            Compute3DInfo();
        }

        public void Update3DPos()
        {
            // Calls UpdateOldPos on the center and each point; the TransFromOld overloads read
            // their starting positions from oldpos.
            center.UpdateOldPos();
            foreach (Point3 pt in points3)
            {
                pt.UpdateOldPos();
            }
        }

        /// <summary>
        /// Order: record the baseline, update the frame, then recompute derived values from the
        /// current points.
        /// </summary>
        public void Update() { Update3DPos(); frame.Update(); Compute3DInfo(); }

        public double GetVolume()
        {
            // Product of half-extents, so one eighth of xlen * ylen * zlen. Example: a 2 by 2 by 2
            // box gives 1. This value is separate from the volume field filled by ComputeVolume.
            return scale.x * scale.y * scale.z;
        }

        public void AddKid(PolyProxy px) { if (kids == null)kids = new List<PolyProxy>(); kids.Add(px); }

        public void RemoveKid(PolyProxy px) { if (kids != null) kids.Remove(px); }

        public Vector2d[] GetConvexhull2d()
        {
            // The Emgu CV sequence lives in this storage, so the hull is copied out with ToArray
            // before the using block disposes it.
            using (MemStorage store = new MemStorage())
            {
                Seq<System.Drawing.PointF> pts = new Seq<System.Drawing.PointF>(store);
                for (int i = 0; i < points.Count; i++)
                {
                    pts.Push(HelperFunction.Vector2PointF(points[i].pos));
                }
                var re = pts.GetConvexHull(Emgu.CV.CvEnum.ORIENTATION.CV_COUNTER_CLOCKWISE).ToArray();
                return (from pf in re
                        select HelperFunction.PointF2Vecter2d(pf)).ToArray();
            }
        }

        /// <summary>
        /// Treats the room as the box between the origin and (rw, rl, rh) on each axis, read from
        /// corners 0, 2 and 4, and returns true as soon as any vertex lies outside it. Example: rw
        /// = 5 and a point at x = -0.1 gives a negative product, so true; x = 5.00005 is still
        /// within the 1e-4 tolerance.
        /// </summary>
        public bool IntersectRoom(PolyProxy room)
        {
            double rw = room.points3[0].pos.x;
            double rl = room.points3[2].pos.y;
            double rh = room.points3[4].pos.z;
            foreach (Point3 pt in this.points3)
            {
                if (pt.pos.x * rw < 0 ||
                    Math.Abs(pt.pos.x) > Math.Abs(rw) + 1e-4 ||
                    pt.pos.y * rl < 0 ||
                    Math.Abs(pt.pos.y) > Math.Abs(rl) + 1e-4 ||
                    pt.pos.z * rh < 0 ||
                    Math.Abs(pt.pos.z) > Math.Abs(rh) + 1e-4)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests each vertex of either shape against the other's box, so it reports overlap only
        /// when some vertex lies inside the other.
        /// </summary>
        public bool Intersect(PolyProxy another)
        {
            foreach (Point3 pt in this.points3) 
            {
                if (another.Contains(pt.pos)) return true;
            }
            foreach (Point3 pt in another.points3)
            {
                if (this.Contains(pt.pos)) return true;
            }
            return false;
        }

        public bool Contains(Vector3d p)
        {
            // Works in the local frame: a point is inside only if it is more than 1e-4 inside
            // every half-extent. Example: xlen = 2 and lp.x = 0.9999 give rx = -0.0001, which is
            // not below -1e-4, so false; points on a face do not count.
            Vector3d lp = frame.GetPointLocalCoord(p);
            double rx = Math.Abs(lp.x) - xlen / 2;
            double ry = Math.Abs(lp.y) - ylen / 2;
            double rz = Math.Abs(lp.z) - zlen / 2;
            return rx < -1e-4 && ry < -1e-4 && rz < -1e-4;
        }

        public void AddOnObject(PolyProxy px) { if (onobjects == null)onobjects = new List<PolyProxy>(); onobjects.Add(px); }
        #endregion

        #region constructors

        public PolyProxy() { }
        public PolyProxy(Point2[] pts, Point3[] pts3)
        {
            Create(pts, pts3);
        }

        public PolyProxy(List<Point2> pts, List<Point3> pts3)
        {
            Create(pts, pts3);
        }

        /// <summary>
        /// Bottom points come first and then top points, and each gets its list index. Clone finds
        /// points by their place in points3 to rebuild polygon references.
        /// </summary>
        public PolyProxy(Polygon bot, Polygon top)
        {
            List<Point3> pts3 = new List<Point3>();
            pts3.AddRange(bot.points3);
            pts3.AddRange(top.points3);
            this.points3 = pts3;
            // Indices follow list order, which Clone and the face loop below depend on.
            int counter = 0; foreach (Point3 p in points3) { p.index = counter++; }
            AddPolygon(bot); AddPolygon(top);
            int nBotPoints = bot.points3.Count;
            for (int i = 0; i < nBotPoints; i++) 
            {
                int bi, bi1;
                bi = i;
                bi1 = (i + 1) % nBotPoints;
                // The first two side faces use edge (i, i+1); later ones reverse it. Example with
                // 4 vertices: edges 0-1, 1-2, then 3-2 and 0-3, so faces 2 and 4 sit on edges 0-1
                // and 2-3, and faces 3 and 5 on edges 1-2 and 3-0. Compute3DInfo later flips each
                // normal outward regardless of winding.
                if (i > 1) { bi = (i + 1) % nBotPoints; bi1 = i; }
                Point3[] targetpts = new Point3[] { bot.points3[bi], bot.points3[bi1], top.points3[bi1], top.points3[bi] };
                Polygon taregetface = new Polygon(targetpts);
                AddPolygon(taregetface);
            }

            this.type = ProxyType.POLY;
            // The frame must exist before Compute3DInfo, which reads it; EstablishLocalFrame needs
            // at least five faces, so the bottom needs at least three vertices.
            EstablishLocalFrame();
            Compute3DInfo();

        }

        /// <summary>
        /// The array overload appends copies into the existing lists; the list overload below
        /// adopts the caller's lists themselves.
        /// </summary>
        protected void Create(Point2[] pts, Point3[] pts3) { this.points.AddRange(pts); this.points3.AddRange(pts3); Build(); AssignIndex(); }

        protected void Create(List<Point2> pts, List<Point3> pts3) { this.points = pts; this.points3 = pts3; Build(); AssignIndex(); }

        /// <summary>
        /// Only an 8-point proxy becomes a cuboid. When points also has 8 entries, Build rebuilds
        /// every face from points and points3, so the two lists must line up.
        /// </summary>
        public bool MakeBox()
        {
            int counts = points3.Count;
            if (counts != 8) return false;
            if (points.Count == counts) Build();
            // The type must be set first, because EstablishOpposite returns without work unless
            // the proxy is a cuboid.
            this.type = ProxyType.CUBOID;
            EstablishOpposite();
            EstablishHexagonIndices();

            return true;
        }

        #endregion

        public void Build()
        {
            // The first half of points and points3 forms the bottom and the second half the top;
            // the two lists must have the same count. Example: 8 points give 4 bottom corners, 4
            // top corners and side faces at polygons[2..5].
            int counts = points.Count;
            int ncounts = counts / 2;
            // Cleared so a repeated Build, as from MakeBox, does not append a second set of faces.
            polygons.Clear();

            Point2[] botPts = new Point2[ncounts];
            for (int i = 0; i < ncounts; i++) { botPts[i] = points[i]; }
            Point3[] botPt3s = new Point3[ncounts];
            for (int i = 0; i < ncounts; i++) { botPt3s[i] = points3[i]; }

            Polygon botplg = new Polygon(botPts); botplg.points3.AddRange(botPt3s);

            for (int i = 0; i < ncounts; i++) { botPts[i] = points[ncounts + i]; }
            for (int i = 0; i < ncounts; i++) { botPt3s[i] = points3[ncounts + i]; }

            Polygon topplg = new Polygon(botPts); topplg.points3.AddRange(botPt3s);

            AddPolygon(botplg);
            AddPolygon(topplg);

            for (int i = 0; i < ncounts; i++)
            {
                int bi, bi1;
                bi = i;
                bi1 = (i + 1) % ncounts;
                if (i > 1) { bi = (i + 1) % ncounts; bi1 = i; }
                Point2[] targetpts = new Point2[] { botplg.points[bi], botplg.points[bi1], topplg.points[bi1], topplg.points[bi] };
                Point3[] targetpts3 = new Point3[] { botplg.points3[bi], botplg.points3[bi1], topplg.points3[bi1], topplg.points3[bi] };
                List<Point2> targetlist = new List<Point2>();
                targetlist.AddRange(targetpts);
                Polygon taregetface = new Polygon(targetlist);
                taregetface.points3.AddRange(targetpts3);
                AddPolygon(taregetface);
            }

            this.type = ProxyType.POLY;
            // An existing frame is kept, so rebuilding faces does not reset the orientation.
            if (frame == null) EstablishLocalFrame();
            this.Compute3DInfo();
        }

        public void AssignIndex() { int counter = 0; foreach (Point2 p in points) { p.index = counter++; } }

        public void ComputeVolume()
        {
            // Fans triangles from bottom vertex 0, which sums to the area when the bottom is
            // convex. Height is the distance between corner 0 of bottom and top. Example: a unit
            // square bottom gives triangles of 0.5 and 0.5, so area 1; with h = 2 the volume is 2.
            if (polygons.Count < 2) {volume = 0; return; }
            Polygon bot = polygons[0];
            Polygon top = polygons[1];
            double h = (top.points3[0].pos - bot.points3[0].pos).Length();
            int botCounts = bot.points3.Count;
            Vector3d c0 = bot.points3[0].pos;
            double sumArea = 0;
            for (int i = 1; i < botCounts - 1; i++)
            {
                Vector3d v1 = bot.points3[i].pos;
                Vector3d v2 = bot.points3[i + 1].pos;
                double area = (v1 - c0).Cross(v2 - c0).Length() / 2;
                sumArea += area;
            }
            volume = sumArea * h;
            return;

        }

        public void ComputeCenter()
        {
            Vector3d sum = new Vector3d();
            foreach (Point3 pt in points3) { sum += pt.pos; }
            // Reuses an existing Point3 so other holders of center keep a live reference. With no
            // points the division gives NaN components.
            if (center == null)
            {
                this.center = new Point3(sum / points3.Count);
            }
            else
            {
                this.center.pos = sum / points3.Count;
            }
        }

        public void AddPolygon(Polygon plg) { this.polygons.Add(plg); plg.hostproxy = this; }

        public void Compute3DInfo()
        {
            // The center must come first, since the normal flip below compares each face center
            // against it.
            this.ComputeCenter();

            foreach (Polygon plg in polygons)
            {
                plg.ComputeCenter3();
                plg.ComputeNormal();
                // Turns the normal to point away from the proxy center. Example: a top face whose
                // computed normal points down gets negated so it points up.
                if (plg.normal.Dot(plg.center.pos - center.pos) < 0) plg.normal = new Vector3d() - plg.normal;
                plg.ComputeLocalFrame();
                plg.ComputeLinesegmentsP3();
            }

            //compute bounding box and width,length,height
            Vector3d boxmin = Vector3d.MaxValue;
            Vector3d boxmax = Vector3d.MinValue;
            foreach (Point3 pt in points3) 
            {
                // Extents are measured in the local frame, so frame must not be null here.
                Vector3d localpos = frame.GetPointLocalCoord(pt.pos);
                boxmin = Vector3d.Min(localpos, boxmin);
                boxmax = Vector3d.Max(localpos, boxmax);
            }
            Vector3d dim = boxmax - boxmin;
            xlen = dim.x; ylen = dim.y; zlen = dim.z;
            scale = dim / 2;

            if (type == ProxyType.CYLINDER)
            { 
                // Axis runs from bottom center to top center; radius is the mean distance of
                // bottom vertices from the bottom center. Example: unit circles at z = -1 and z =
                // 1 give radius 1, axis length 2 and cylindicalScale (1, 1, 1).
                Vector3d v = polygons[1].center.pos - polygons[0].center.pos;
                cylindicalAxis = v.Normalize();
                double r = 0;
                foreach(Point3 pt3 in polygons[0].points3)
                {
                    double d = (pt3.pos - polygons[0].center.pos).Length();
                    r += d;
                }
                r /= polygons[0].points3.Count;
                cylindicalRadius = r;
                cylindicalScale = new Vector3d(r, r, v.Length() / 2);
            }
            ComputePointNormals();
        }
        
        /// <summary>
        /// Each vertex normal is the normalized sum of the normals of the faces that contain it;
        /// for a box corner on three axis-aligned faces that is a diagonal direction such as (1, 1,
        /// 1) / √3.
        /// </summary>
        void ComputePointNormals() 
        {
            foreach(Point3 pt in points3)
            {
                Vector3d n = new Vector3d();
                foreach (Polygon plg in polygons) 
                {
                    if (plg.points3.Contains(pt)) n += plg.normal;
                }
                pt.normal = n.Normalize();
            }
        }

        void EstablishOpposite()
        {
            if (type != ProxyType.CUBOID) return;
            // Bottom pairs with top; with the side-face order from the constructor and Build,
            // faces 2 and 4 lie on opposite edges, as do 3 and 5.
            polygons[0].opposite = polygons[1];
            polygons[1].opposite = polygons[0];
            polygons[2].opposite = polygons[4];
            polygons[4].opposite = polygons[2];
            polygons[3].opposite = polygons[5];
            polygons[5].opposite = polygons[3];
        }

        void EstablishHexagonIndices()
        {
            // A fixed set of six indices into points3, the same for every cuboid, so it depends on
            // corners keeping their standard order.
            hexagonindice = new List<int>();
            hexagonindice.Add(4);
            hexagonindice.Add(0);
            hexagonindice.Add(1);
            hexagonindice.Add(2);
            hexagonindice.Add(6);
            hexagonindice.Add(7);
        }

        void EstablishLocalFrame()
        {
            if (polygons == null || polygons.Count < 5) return;
            ComputeCenter();
            foreach (Polygon plg in polygons) plg.ComputeCenter3();
            // x runs from the bottom center to the top center and y from face 2's center to face
            // 4's center; z is their cross product. They are passed to CoordinateFrame in the
            // order y, z, x.
            Vector3d x = polygons[1].center.pos - polygons[0].center.pos;
            Vector3d y = polygons[4].center.pos - polygons[2].center.pos;
            x = x.Normalize(); y = y.Normalize();
            Vector3d z = x.Cross(y).Normalize();
            frame = new CoordinateFrame(center.pos, y, z, x);
        }

        public Object Clone()
        {
            PolyProxy clone = new PolyProxy();
            List<Point2> newpts = new List<Point2>();
            List<Point3> newpts3 = new List<Point3>();
            // Points are cloned first; each cloned face then has its points replaced by the clones
            // at the same index, so sharing between faces carries over.
            foreach (Point2 p in points) { newpts.Add(p.Clone() as Point2); }
            foreach (Point3 p3 in points3) { newpts3.Add(p3.Clone() as Point3); }
            clone.points = newpts;
            clone.points3 = newpts3;
            List<Polygon> newpolys = new List<Polygon>();
            foreach (Polygon plg in polygons) { newpolys.Add(plg.Clone() as Polygon); }
            int cc = 0;
            foreach (Polygon plg in polygons) 
            { 
                Polygon np = newpolys[cc];
                for (int i = 0; i < plg.points3.Count; i++) 
                {
                    // Looks up each Point3's place in points3, so the cloned
                    // faces share the cloned points just as the source faces share theirs.
                    int index = points3.IndexOf(plg.points3[i]);
                    np.points3[i] = newpts3[index];
                }
                cc++;
            }
            clone.polygons = newpolys;
            foreach (Polygon plg in newpolys) plg.hostproxy = clone;

            // Fields not set in this method keep their default values in the clone.
            clone.prevattachindex = clone.attachindex = this.attachindex;
            clone.center = new Point3(center.pos);
            clone.index = index;
            clone.type = type;

            clone.txtquads = new List<Polygon>();
            if (txtquads != null)
            {
                foreach (Polygon txt in txtquads) 
                {
                    // Texture quads are matched by their position in polygons, so each must be one
                    // of this proxy's faces; otherwise IndexOf returns -1.
                    int lo = polygons.IndexOf(txt);
                    Polygon newtxt = clone.polygons[lo];
                    newtxt.textureindex = txt.textureindex;
                    clone.txtquads.Add(newtxt);
                }
            }
            // A new frame object, so transforming the clone does not move this proxy's frame.
            clone.frame = new CoordinateFrame(frame.o, frame.x, frame.y, frame.z);
            clone.Compute3DInfo();
            return clone;
        }

        public static void OptimizeBox(PolyProxy box, Vector3d c, double xlen, double ylen, double zlen)
        {
            Vector3d axisx = box.polygons[2].center.pos - box.polygons[4].center.pos; //normal x
            Vector3d axisy = box.polygons[3].center.pos - box.polygons[5].center.pos; //normal y
            Vector3d axisz = box.polygons[1].center.pos - box.polygons[0].center.pos; //normal z

            // If opposite face normals point in opposite directions, one is negated before adding
            // so they don't cancel.
            int z = box.polygons[2].normal.Dot(box.polygons[4].normal) < 0 ? -1 : 1;
            Vector3d normalx = (box.polygons[2].normal + box.polygons[4].normal * z).Normalize();
            if (normalx.Dot(axisx) < 0) normalx = new Vector3d() - normalx;

            z = box.polygons[3].normal.Dot(box.polygons[5].normal) < 0 ? -1 : 1;
            Vector3d normaly = (box.polygons[3].normal + box.polygons[5].normal * z).Normalize();
            if (normaly.Dot(axisy) < 0) normaly = new Vector3d() - normaly;

            z = box.polygons[1].normal.Dot(box.polygons[0].normal) < 0 ? -1 : 1;
            Vector3d normalz = (box.polygons[1].normal + box.polygons[0].normal * z).Normalize();
            if (normalz.Dot(axisz) < 0) normalz = new Vector3d() - normalz;

            // The lengths come in as full extents and are halved. Example: xlen = 2 puts corners
            // at c.x ± 1.
            xlen /= 2; ylen /= 2; zlen /= 2;
            // Corners are rewritten axis-aligned around c, bottom (z = -zlen) as 0..3 and top as
            // 4..7. Centers and normals are not recomputed here.
            box.points3[0].pos = c + new Vector3d(xlen, -ylen, -zlen);
            box.points3[1].pos = c + new Vector3d(xlen, ylen, -zlen);
            box.points3[2].pos = c + new Vector3d(-xlen, ylen, -zlen);
            box.points3[3].pos = c + new Vector3d(-xlen, -ylen, -zlen);
            box.points3[4].pos = c + new Vector3d(xlen, -ylen, zlen);
            box.points3[5].pos = c + new Vector3d(xlen, ylen, zlen);
            box.points3[6].pos = c + new Vector3d(-xlen, ylen, zlen);
            box.points3[7].pos = c + new Vector3d(-xlen, -ylen, zlen);
        }

        public static PolyProxy CreateCuboid(Vector3d center, Vector3d scale)
        {
            Vector3d scale2 = scale;
            // scale holds half-extents. Top corners repeat the bottom's x, y order, so top vertex
            // k sits above bottom vertex k, as the constructor's side-face loop needs. Example:
            // center 0 and scale (1, 2, 3) span x in [-1, 1], y in [-2, 2] and z in [-3, 3].
            Point3[] BottomPts3 = new Point3[]
            { new Point3(new Vector3d(center - scale2)), 
              new Point3(new Vector3d(center + new Vector3d(-scale2.x, scale2.y, -scale2.z))),
              new Point3(new Vector3d(center + new Vector3d(scale2.x, scale2.y, -scale2.z))),
              new Point3(new Vector3d(center + new Vector3d(scale2.x, -scale2.y, -scale2.z)))
            };
            Point3[] topPts3 = new Point3[] 
            { 
                new Point3(new Vector3d(center + new Vector3d(-scale2.x, -scale2.y, scale2.z))),
                new Point3(new Vector3d(center + new Vector3d(-scale2.x, scale2.y, scale2.z))),
                new Point3(new Vector3d(center + new Vector3d(scale2.x, scale2.y, scale2.z))),
                new Point3(new Vector3d(center + new Vector3d(scale2.x, -scale2.y, scale2.z)))
            };

            Polygon bot = new Polygon(BottomPts3);
            Polygon top = new Polygon(topPts3);
            PolyProxy p = new PolyProxy(bot, top);
            p.MakeBox();
            return p;
        }

        public static PolyProxy CreateCylinder(int nslices)
        {
            // MakeBox is not called, so the type stays POLY as set by the constructor.
            Polygon bot = Polygon.CreateCircle(nslices, -1);
            Polygon top = Polygon.CreateCircle(nslices, 1);
            PolyProxy p = new PolyProxy(bot, top);
            return p;
        }

        public List<PolyProxy> Split(Vector3d dir)
        {
            List<Polygon> flatpolys = new List<Polygon>();
            foreach (Polygon plg in polygons) 
            { 
                // A face counts as a cap when the absolute cosine between its normal and dir
                // exceeds 0.5, that is, within 60 degrees; exactly two such faces are required or
                // an exception is thrown.
                double score = Math.Abs(plg.normal.Dot(dir)); 
                if (score > 0.5) 
                { 
                    flatpolys.Add(plg); 
                } 
            }
            if (flatpolys.Count != 2) throw new Exception();

            Polygon p1 = flatpolys[0];
            Polygon p2 = flatpolys[1];
            Vector3d newcenter = (p1.center.pos + p2.center.pos) / 2;
            // The middle face is p1 moved halfway to p2. Example: caps at z = 0 and z = 2 along
            // dir z give a middle face at z = 1 and two halves of height 1.
            Vector3d offset = newcenter - p1.center.pos;

            Polygon np1 = p1.Clone() as Polygon;
            for(int i = 0; i < np1.points3.Count; i++)
            {
                np1.points3[i].pos += offset;
            }

            // np1 and its points are shared by both halves, and p1 and p2 remain the original's
            // objects; the second constructor renumbers np1's points and leaves np1.hostproxy
            // pointing at px2.
            PolyProxy px1 = new PolyProxy(p1,np1);
            PolyProxy px2 = new PolyProxy(np1, p2);

            px1.MakeBox();
            px2.MakeBox();

            return new List<PolyProxy>(){px1, px2};
        }

        public MyGeometry.Vector3d GetLongestDirection() 
        {
            // x wins only when strictly largest, y wins a tie with x, and z takes any other case.
            // Example: scale (2, 2, 1) gives y; (1, 1, 1) gives z. The result is a local-axis unit
            // vector.
            if (scale.x > scale.y && scale.x > scale.z) return new MyGeometry.Vector3d(1, 0, 0);
            else if (scale.y > scale.z && scale.y >= scale.x) return new MyGeometry.Vector3d(0, 1, 0);
            else return new MyGeometry.Vector3d(0, 0, 1);
        }


        public int CompareTo(PolyProxy other)
        {
            // Sorts by descending depth. Example: a.depth = 5 and b.depth = 2 give Sign(2 - 5) =
            // -1, so a comes before b.
            int k = Math.Sign(other.depth - depth);
            return k;

        }



    }
}
