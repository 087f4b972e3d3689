/*
 * Models a scene object as a prism of Point3 corners. It has one ring of corners, a second ring of
 * the same size and one side quad per ring edge, and every face shares the proxy's own Point3
 * objects. The bot/top constructor, Build, MakePolyProxy and GCProxy add faces in the order first
 * ring, second ring, then side quads, and most geometry later indexes faces by that order, such as
 * 2 against 4 and 3 against 5 as box axes. Compute3DInfo must run after corners move. It refreshes
 * centers, outward normals, box extents and the local frame that Contains and the intersection
 * tests read. The metaphor classes turn drag start and end points of on-screen handles into a
 * Transform, and RigidTransMetaphor shifts a group of handles from their saved old positions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MyGeometry;


namespace SmartArrangement
{
    /// <summary>
    /// Proxy class, compose of one or a list of polygons.
    /// One or more proxies may compose a parent obj. 
    /// </summary>
    public class PolyProxy : ICloneable, IComparable<PolyProxy>
    {
        public List<int> enclosingindex = null;

        public List<Vector2d> srctxtpos = null;

        /// <summary>
        /// Set by Compute3DInfo only when there are exactly six faces: the distances between the
        /// centers of faces 2 and 4, 3 and 5, and 1 and 0. Contains compares local coordinates
        /// against half of each.
        /// </summary>
        public double xlen=0, ylen=0, zlen=0;
        /// <summary>
        /// Holds (xlen, ylen, zlen) once Compute3DInfo has seen six faces; GetVolume and
        /// GetLongestDirection read it, so on other proxies it keeps its default.
        /// </summary>
        public Vector3d scale;

        public Mesh mesh = null;
        public ProxyType type = ProxyType.CUBOID;

        public bool isfixed = false, deleted = false;
        public bool occuluded = false;

        public PolyProxy jointproxy = null;
        public List<PolyProxy> mirrorsymmetry = new List<PolyProxy>();
        public List<Symmetry> symmelement = new List<Symmetry>();

        /// <summary>
        /// Replaced by ComputeSymmetryPlanes on every call; stays an empty list when the first face
        /// has an odd corner count.
        /// </summary>
        public List<Symmetry> symmplanes = null;



        public bool isjointhoster = false;
        public LineSegment jointline = null;

        //PROPAGATION
        public bool excluedforpropagation = false;
        public int maxlevel = 0;
        /// <summary>
        /// Created on the first AddKid; RemoveKid does nothing while it is still null.
        /// </summary>
        public List<PolyProxy> kids = null;

        
                
        public int groupindex = -1;
        /// <summary>
        /// Carried over by both clone methods.
        /// </summary>
        public int index = -1;
        public int segindex = -1;
        public int refindex = -1;

        public int tmpindex = -1;

        public int level = 0;

        public double fittingcost = 0;

        /// <summary>
        /// Local box axes built by Compute3DInfo from opposite face centers. Contains dereferences
        /// it, so it throws a NullReferenceException on a proxy that has never had six faces.
        /// </summary>
        public CoordinateFrame frame = null;


        public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();
        public RotationMetaphor rotationmetaphor = null;

        /// <summary>
        /// Mean of points3, kept as the same Point3 object once it exists; face normals are turned
        /// outward relative to it and the box frame is placed at it.
        /// </summary>
        public Point3 center = null;
        public Point2 center2 = null;

        public List<Polygon> bendingslices = null;
        public List<PolyProxy> slicingboxes = null;
        public Vector2d[] vps = null;

        public Hull convexhull = null;

        //Texture
        public int attachindex=0, prevattachindex = 0;
        
        public bool visited = false;

        /// <summary>
        /// Face order matters: 0 and 1 are the two rings, then one side quad per ring edge. Faces
        /// hold the same Point3 objects as points3, so moving a corner moves every face that uses
        /// it.
        /// </summary>
        public List<Polygon> polygons = new List<Polygon>();
        /// <summary>
        /// Paired by position with points3 when a proxy is built from both lists; the bot/top
        /// constructor leaves this list empty.
        /// </summary>
        public List<Point2> points = new List<Point2>();
        public List<Point3> points3 = new List<Point3>();

        /// <summary>
        /// -1 until ComputeVolume runs; GetVolume does not read it.
        /// </summary>
        public double volume = -1;
        /// <summary>
        /// Sort key for CompareTo.
        /// </summary>
        public double depth = 0;

        public List<int> hexagonindice = null;
        /// <summary>
        /// Faces of this proxy marked for texture; both clone methods map each one to the copy by
        /// its position in polygons.
        /// </summary>
        public List<Polygon> txtquads = null;
        public List<LineSegment> enclosingimglines = null;

        
        public Quad srcenclosingtxtquad = null;
        public Quad tarenclosingtxtquad = null;

        public List<System.Drawing.Point[]> objprofile = null;
        //constructor
        public PolyProxy()
        {

        }

        /// <summary>
        /// Converts an image PointF to a Vector2d through HelperFunction.
        /// </summary>
        static Func<System.Drawing.PointF, Vector2d> bw = (pf => HelperFunction.PointF2Vecter2d(pf));

        /// <summary>
        /// Compute symmetry planes
        /// </summary>
        public void ComputeSymmetryPlanes()
        {
            // The list is replaced first, so earlier planes are gone even when the odd-count check
            // below returns early.
            symmplanes = new List<Symmetry>();

            // Only the corner count of face 0 is read; with n corners, faces 2 to n+1 are the side
            // quads, and side i sits across from side i + n/2.
            Polygon bround = polygons[0];
            int nround = bround.points3.Count;

            // An odd ring has no side directly across from each side, so no planes are made.
            if (nround % 2 != 0)
            {
                Console.WriteLine("no mirror symmetry palnes for this proxy!");
                return;
            }

            int num = nround / 2;
            for (int i = 0; i < num; ++i)
            {
                // Example: a box ring of 4 corners gives num 2, pairing face 2 with face 4 and
                // face 3 with face 5; each plane passes through the midpoint of the two face
                // centers and takes the left face's normal.
                int lindex = i + 2;
                int rindex = lindex + num;

                Polygon left = polygons[lindex];
                Polygon right = polygons[rindex];

                Vector3d pos = (left.center.pos + right.center.pos) / 2.0;
                Vector3d normal = left.normal;

                Symmetry symmetry = new Symmetry(pos, normal);
                symmplanes.Add(symmetry);
            }
        }

        /// <summary>
        /// Transform about center
        /// </summary>
        /// <param name="tran"></param>
        public void Transform(Matrix4d tran, Vector3d c)
        {
            // Points are moved about c: subtract c, apply tran, add c back.
            Vector4d vc = new Vector4d(c, 1);

            for (int i = 0; i < points3.Count; ++i)
            {
                Vector3d p = points3[i].pos;
                Vector4d pv = new Vector4d(p, 1);

                // Both homogeneous vectors have w = 1, so pv - vc has w = 0 and any translation
                // part of tran is dropped; only its linear part acts, and adding vc restores w to
                // 1.
                Vector4d tp = tran * (pv - vc) + vc;

                // Only pos is written; oldpos is left alone, so TransFromOld can still start from
                // the saved pose.
                points3[i].pos[0] = tp.x;
                points3[i].pos[1] = tp.y;
                points3[i].pos[2] = tp.z;
            }
            // Refreshes centers, normals, extents and frame from the moved corners; without it
            // Contains and face data would still describe the old pose.
            Compute3DInfo();
        }

        /// <summary>
        /// Transform, about the coordinate origin
        /// </summary>
        /// <param name="tran"></param>
        public void Transform(Matrix4d tran)
        {
            // Here w stays 1, so a translation inside tran is applied, unlike in the overload that
            // takes a center.
            for (int i = 0; i < points3.Count; ++i)
            {
                Vector3d p = points3[i].pos;
                Vector4d pv = new Vector4d(p, 1);

                Vector4d tp = tran * pv;

                points3[i].pos[0] = tp.x;
                points3[i].pos[1] = tp.y;
                points3[i].pos[2] = tp.z;
            }
            
            Compute3DInfo();
        }

        /// <summary>
        /// Applies tran about c to oldpos instead of pos, so calling it again with a new matrix
        /// replaces the earlier result instead of stacking on it, until Update3DPos stores a new
        /// base.
        /// </summary>
        public void TransFromOld(Matrix4d tran, Vector3d c)
        {
            Vector4d vc = new Vector4d(c, 1);

            for (int i = 0; i < points3.Count; ++i)
            {
                Vector3d p = points3[i].oldpos;
                Vector4d pv = new Vector4d(p, 1);

                Vector4d tp = tran * (pv - vc) + vc;

                points3[i].pos[0] = tp.x;
                points3[i].pos[1] = tp.y;
                points3[i].pos[2] = tp.z;
            }
            Compute3DInfo();
        }

        /// <summary>
        /// Same as the overload above but about the origin, where a translation in tran takes
        /// effect.
        /// </summary>
        public void TransFromOld(Matrix4d tran)
        {
            for (int i = 0; i < points3.Count; ++i)
            {
                Vector3d p = points3[i].oldpos;
                Vector4d pv = new Vector4d(p, 1);

                Vector4d tp = tran * pv;

                points3[i].pos[0] = tp.x;
                points3[i].pos[1] = tp.y;
                points3[i].pos[2] = tp.z;
            }

            Compute3DInfo();
        }



        /// <summary>
        /// Update 3D pos to oldpos...
        /// </summary>
        public void Update3DPos()
        {
            // Calls UpdateOldPos on the center and on every corner; center must already exist, so
            // a constructor or Compute3DInfo has to have run first.
            center.UpdateOldPos();
            foreach (Point3 p3 in points3) p3.UpdateOldPos();
            
        }

        public double GetVolume()
        {
            // Product of the box extents, meaningful once Compute3DInfo has set scale on a
            // six-faced proxy; scale (2, 3, 4) gives 24.
            return scale[0] * scale[1] * scale[2];
        }


        /// <summary>
        /// Add Kid
        /// </summary>
        /// <param name="px"></param>
        public void AddKid(PolyProxy px)
        {
            if(kids==null) kids = new List<PolyProxy>();
            kids.Add(px);
        }

        public void RemoveKid(PolyProxy px)
        {
            if (kids == null) return;
            kids.Remove(px);
        }
        



        /// <summary>
        /// Convex hull 2d
        /// </summary>
        /// <returns></returns>
        public Vector2d[] GetConvexhull2d()
        {
            // Builds an Emgu CV point sequence from the 2D points and takes its counter-clockwise
            // convex hull. The result is copied into an array before the using block frees the
            // storage, so the returned Vector2d array does not depend on it.
            using (Emgu.CV.MemStorage stor = new Emgu.CV.MemStorage()) //allocate storage for contour approximation
            {
                var res = new Emgu.CV.Seq<System.Drawing.PointF>(stor);

                for (int i = 0; i < points.Count; ++i)
                    res.Push(HelperFunction.Vector2PointF(points[i].pos));

                var conv = res.GetConvexHull(Emgu.CV.CvEnum.ORIENTATION.COUNTER_CLOCKWISE);
                var convave = conv.ToArray();



                Vector2d[] cjjave = convave.Select(pf => HelperFunction.PointF2Vecter2d(pf)).ToArray();

                return cjjave;
            }
        }

        /// <summary>
        /// Is proxy intersecting a given room
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public bool IntersectRoom(PolyProxy room)
        {
            // Reads the room's reach on each axis from fixed corners: x from corner 0, y from
            // corner 2 and z from corner 4. The test below measures against these values from the
            // origin, so it relies on the room's corners being laid out that way around the
            // origin.
            double xroom = room.points3.ElementAt(0).pos.x;
            double yroom = room.points3.ElementAt(2).pos.y;
            double zroom = room.points3.ElementAt(4).pos.z;

            foreach (Point3 p in points3)
            {

                // A corner counts as outside when a coordinate has the opposite sign to the room's
                // value or exceeds its magnitude by more than 0.0001. Example: room x of 5 and a
                // corner at x = -1 give -5 < 0, so true is returned at once; false only when every
                // corner passes.
                if (p.pos.x * xroom < 0 || Math.Abs(p.pos.x) > (Math.Abs(xroom) + 0.0001)
                    || p.pos.y * yroom < 0 || Math.Abs(p.pos.y) > (Math.Abs(yroom) + 0.0001)
                    || p.pos.z * zroom < 0 || Math.Abs(p.pos.z) > (Math.Abs(zroom) + 0.0001))
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Intersection with another proxy
        /// </summary>
        /// <param name="another"></param>
        /// <returns></returns>
        public bool Intersect(PolyProxy another)
        {
            // Tests each corner of this proxy against the other box and then the other way round,
            // returning on the first hit. Only corners are tested, so an overlap in which neither
            // box holds a corner of the other gives false.
            foreach (Point3 p in points3)
            {
                var p3 = p;
                if (another.Contains(p3.pos)) return true;
            }

            foreach (Point3 p in another.points3)
            {
                var p3 = p;
                if (Contains(p3.pos)) return true;
            }

            return false;
        }

        /// <summary>
        /// check intersection between one bounding box and one mesh
        /// </summary>
        public int IntersectPoly(PolyProxy another)
        {
            // Same two-way corner test as Intersect, but it tells which side hit: 1 when a corner
            // of this proxy lies in another, 2 when a corner of another lies in this one, 0 for
            // neither. When both hold, the first loop wins with 1.
            foreach (Point3 point in points3)
            {
                Point3 point2 = point;
                if (another.Contains(point2.pos))
                {
                    return 1;
                }
            }
            foreach (Point3 point3 in another.points3)
            {
                Point3 point4 = point3;
                if (Contains(point4.pos))
                {
                    return 2;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Proxy contains a point
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool Contains(Vector3d p)
        {
            // Maps p into the box frame, where the box spans plus or minus half of each extent
            // around its center.
            Vector3d plocal = frame.GetPointLocalCoord(p);



            double dx = Math.Abs(plocal.x) - xlen / 2;
            double dy = Math.Abs(plocal.y) - ylen / 2;
            double dz = Math.Abs(plocal.z) - zlen / 2;

            // Strictly inside by a 0.0001 margin, so points on or very near a face count as
            // outside. Example: xlen 2 and local x 0.99995 give dx = -0.00005, which is not below
            // -0.0001, so false.
            return (dx < -0.0001 && dy < -0.0001 && dz < -0.0001);
        }



        /// <summary>
        /// Standing on object
        /// </summary>
        public List<PolyProxy> onobjects = null;


        /// <summary>
        /// Creates the list on first use; adding the same proxy twice keeps both entries.
        /// </summary>
        public void AddOnObject(PolyProxy px)
        {
            if (onobjects == null) onobjects = new List<PolyProxy>();
            onobjects.Add(px);
        }
        public Polygon attachingFace = null;
        public PolyProxy onproxy = null;
        


        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone_old()
        {
            // Clones faces 0 and 1 and rebuilds the sides with MakePolyProxy, so side faces are
            // new polygons rather than clones of the source's.
            PolyProxy proxy = new PolyProxy();
            Polygon botfce = polygons[0].Clone() as Polygon;
            if (polygons.Count == 1)
            {
                // The copy takes the cloned face's point lists as its own points and points3.
                proxy.AddPolygon(botfce);
                proxy.points = botfce.points;
                proxy.points3 = botfce.points3;
            }
            else
            {
                Polygon topfce = polygons[1].Clone() as Polygon;
                // MakePolyProxy gives null when the two rings differ in corner count.
                proxy = MakePolyProxy(botfce, topfce);
            }

            // textid is copied by face position, matching the copy's faces one to one with the
            // source's.
            int kk = 0;
            foreach (Polygon pp in proxy.polygons)
            {
                Polygon ppp = pp;
                ppp.textid = polygons[kk++].textid;
            }
            proxy.prevattachindex= proxy.attachindex = attachindex;
            proxy.center = new Point3(center.pos);
            proxy.txtquads = new List<Polygon>();
            proxy.index = index;
            proxy.type = type;
            foreach (Polygon pp in proxy.polygons)
            {
                Polygon ppp = pp;
                ppp.CreatePropagatingPoints();
            }

            if (txtquads != null)
            {
                foreach (Polygon p in txtquads)
                {
                    Polygon pp = p;
                    // Each texture quad is found in the source by position, and the copy's face at
                    // the same position takes its textureindex and joins the copy's txtquads.
                    int index = polygons.IndexOf(pp);
                    Polygon pp2 = proxy.polygons[index];
                    pp2.textureindex = pp.textureindex;
                    proxy.txtquads.Add(pp2);
                }
            }

            proxy.Compute3DInfo();

            return proxy;
        }


        
        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Copies every Point2, Point3 and face, then points each copied face at the copied
            // corners instead of the source's.
            PolyProxy proxy = new PolyProxy();

            List<Point2> pts2 = new List<Point2>();
            List<Point3> pts3 = new List<Point3>();
                        
            foreach (Point2 p2 in points) pts2.Add(p2.Clone() as Point2);
            foreach (Point3 p3 in points3) pts3.Add(p3.Clone() as Point3);

            proxy.points = pts2;
            proxy.points3 = pts3;
            List<Polygon> polygons2 = new List<Polygon>();
            foreach (Polygon ply in polygons)
            {
                Polygon ppp = ply;
                polygons2.Add(ppp.Clone() as Polygon);
            }
            
            int k = 0;
            foreach (Polygon ply in polygons)
            {
                // Each face of the copy is pointed at the copied Point3 objects, looked up by
                // their place in points3. Corners shared between faces stay shared, so moving a
                // copied point moves every face that uses it.
                Polygon ppp = ply;
                Polygon prim = polygons2[k];
                for(int v=0;v<ppp.points3.Count;++v){
                    // Every face corner must also be in points3, since its position there chooses
                    // the copied Point3.
                    int tindex = points3.IndexOf(ppp.points3[v]);
                    prim.points3[v] = pts3[tindex];
                }
                k++;
            }

            
                        
            proxy.polygons = polygons2;
            // Each copied face is pointed at the new proxy as its host.
            foreach (Polygon ply in polygons2) ply.hostproxy = proxy;
            proxy.prevattachindex = proxy.attachindex = attachindex;
            // The copy gets its own center Point3; Compute3DInfo below sets its position again
            // from the copied corners.
            proxy.center = new Point3(center.pos);
            proxy.index = index;
            proxy.type = type;

            proxy.txtquads = new List<Polygon>();

            if (txtquads != null)
            {
                foreach (Polygon p in txtquads)
                {
                    Polygon pp = p;
                    // Texture faces are mapped by position exactly as in Clone_old, so the copy's
                    // txtquads hold the copy's own faces.
                    int index = polygons.IndexOf(pp);
                    Polygon pp2 = proxy.polygons[index];
                    pp2.textureindex = pp.textureindex;
                    proxy.txtquads.Add(pp2);
                }
            }

            // Rebuilds centers, normals, extents and frame for the copy from its copied corners.
            proxy.Compute3DInfo();

            return proxy;
        }


        /// <summary>
        /// Make Box from a top and bot face
        /// Assumption is that each face has four vertices, and the order is corresponding
        /// </summary>
        /// <param name="bot"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public static PolyProxy MakePolyProxy(Polygon bot, Polygon top)
        {
            // Returns null when the rings differ in 2D corner count; the 3D counts are not
            // compared.
            if (!(top.points.Count == bot.points.Count)) return null;

            int num = bot.points.Count;
            List<Point2> pts2 = new List<Point2>();
            pts2.AddRange(bot.points);
            pts2.AddRange(top.points);

            List<Point3> pts3 = new List<Point3>();
            pts3.AddRange(bot.points3);
            pts3.AddRange(top.points3);

            // Point2.index is set to the position in the joined list, first ring then second,
            // overwriting whatever index the input points had.
            int tindex = 0;
            foreach (Point2 p in pts2)
            {
                p.index = tindex++;
            }

            // The list constructor runs Build, which makes its own faces; those are cleared so the
            // proxy holds bot and top themselves, keeping their identity and any data on them.
            PolyProxy proxy = new PolyProxy(pts2, pts3);
            proxy.polygons.Clear();

            proxy.AddPolygon(bot);
            proxy.AddPolygon(top);

            
            // One side quad per ring edge: bot corners i and i+1, then top corners i+1 and i; with
            // a 4-corner ring, i = 3 wraps to corner 0. Unlike Build and the bot/top constructor,
            // the edge order is not swapped for i > 1.
            for (int i = 0; i < num; ++i)
            {
                Point2[] pts = new Point2[]{ 
                    bot.points[i],
                    bot.points[(i+1)%num],
                    top.points[(i+1)%num], 
                    top.points[i]};

                Point3[] pts3m = new Point3[]{ 
                    bot.points3[i], 
                    bot.points3[(i+1)%num],
                    top.points3[(i+1)%num], 
                    top.points3[i] };

                List<Point2> pts2mm = new List<Point2>();
                pts2mm.AddRange(pts);
                Polygon plg = new Polygon(pts2mm);
                plg.points3.AddRange(pts3m);
                proxy.AddPolygon(plg);
            }
            
                        
            // Runs after the side faces exist, so normals, extents and the frame take every face
            // into account.
            proxy.Compute3DInfo();

            return proxy;

        }


        /// <summary>
        /// Optimize to make a box proxy 
        /// </summary>
        /// <param name="center"></param>
        /// <returns></returns>
        public static void OptimizeBox(PolyProxy box, Vector3d c, double xlen, double ylen, double zlen)
        {
            
            // Axes point from the center of face 4 to face 2, face 5 to face 3 and face 0 to face
            // 1, the usual opposite pairs.
            Vector3d xaxis = box.polygons[2].center.pos - box.polygons[4].center.pos;
            Vector3d yaxis = box.polygons[3].center.pos - box.polygons[5].center.pos;
            Vector3d zaxis = box.polygons[1].center.pos - box.polygons[0].center.pos;

            //x-axis
            int flipx = box.polygons[2].normal.Dot(box.polygons[4].normal) < 0 ? -1 : 1;
            // The two normals are summed with the second flipped when they point apart, averaging
            // the pair; the result is then turned to agree with the axis from face centers.
            Vector3d sx = box.polygons[2].normal + flipx * box.polygons[4].normal;
            Vector3d normalx = sx.Normalize();
            if (normalx.Dot(xaxis) < 0) normalx = new Vector3d() - normalx;

            //y-axis
            int flipy = box.polygons[3].normal.Dot(box.polygons[5].normal) < 0 ? -1 : 1;
            Vector3d sy = box.polygons[3].normal + flipy * box.polygons[5].normal;
            Vector3d normaly = sy.Normalize();
            if (normaly.Dot(yaxis) < 0) normaly = new Vector3d() - normaly;
            
            //z-axis
            int flipz = box.polygons[1].normal.Dot(box.polygons[0].normal) < 0 ? -1 : 1;
            Vector3d sz = box.polygons[1].normal + flipz * box.polygons[0].normal;
            Vector3d normalz = sz.Normalize();
            if (normalz.Dot(zaxis) < 0) normalz = new Vector3d() - normalz;


            // From here the lengths are half extents. The eight corners are written axis-aligned
            // around c, with corners 0 to 3 at -zlen and 4 to 7 at +zlen; for example, c at the
            // origin and xlen 2 put corner 0 at x = 1.
            xlen /= 2;
            ylen /= 2;
            zlen /= 2;

            box.points3[0].pos = c + new Vector3d(xlen, -ylen, -zlen);
            box.points3[1].pos = c + new Vector3d(xlen, ylen, -zlen);
            box.points3[2].pos = c + new Vector3d(-xlen, ylen, -zlen);
            box.points3[3].pos = c + new Vector3d(-xlen, -ylen, -zlen);
            box.points3[4].pos = c + new Vector3d(xlen, -ylen, zlen);
            box.points3[5].pos = c + new Vector3d(xlen, ylen, zlen);
            box.points3[6].pos = c + new Vector3d(-xlen, ylen, zlen);
            box.points3[7].pos = c + new Vector3d(-xlen, -ylen, zlen);
        }

        /// <summary>
        /// Create Cuboid
        /// </summary>
        /// <param name="center"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static PolyProxy CreateCuboid(Vector3d center, Vector3d scale)
        {
            // Corners are placed at center plus or minus each component of scale, so the box spans
            // twice scale on each axis; scale (1, 1, 1) gives a cube of side 2.
            Vector3d halfscale = scale;

            // First ring at center.z - scale.z and second at center.z + scale.z, in the same x, y
            // order, so corner i of one sits over corner i of the other as the bot/top constructor
            // needs.
            Point3[] pts3 = new Point3[]{ new Point3(new Vector3d(center - halfscale)),
                                         new Point3(new Vector3d(center + new Vector3d(-halfscale.x,halfscale.y,-halfscale.z))),
                                         new Point3(new Vector3d(center + new Vector3d(halfscale.x,halfscale.y,-halfscale.z))),
                                         new Point3(new Vector3d(center + new Vector3d(halfscale.x,-halfscale.y,-halfscale.z)))
            };
            Point3[] pts3_ = new Point3[]{ new Point3(new Vector3d(center + new Vector3d(-halfscale.x,-halfscale.y,halfscale.z))),
                                         new Point3(new Vector3d(center + new Vector3d(-halfscale.x,halfscale.y,halfscale.z))),
                                         new Point3(new Vector3d(center + new Vector3d(halfscale.x,halfscale.y,halfscale.z))),
                                         new Point3(new Vector3d(center + new Vector3d(halfscale.x,-halfscale.y,halfscale.z)))
            };


            Polygon bottom = new Polygon(pts3);
            Polygon top = new Polygon(pts3_);

            // The bot/top constructor adds the side faces and computes the geometry before MakeBox
            // is called.
            PolyProxy proxy = new PolyProxy(bottom, top);
            proxy.MakeBox();

            return proxy;
            
        }

        /// <summary>
        /// Create Cylinder
        /// </summary>
        /// <param name="nslices"></param>
        /// <returns></returns>
        public static PolyProxy CreateCylinder(int nslices)
        {
            // Both rings come from Polygon.CreateCircle with the same slice count, which the
            // bot/top constructor needs to pair corners; it makes one side quad per slice.
            Polygon bottom = Polygon.CreateCircle(nslices, -1);
            Polygon top = Polygon.CreateCircle(nslices,1);
            PolyProxy cylinder = new PolyProxy(bottom, top);

            return cylinder;
        }


        /// <summary>
        /// split at the direction 
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public List<PolyProxy> Split(Vector3d dir)
        {
            // With a unit dir and unit normals, |cos| > 0.5 means within 60 degrees, so for a box
            // split along one of its axes the two faces across that axis are picked.
            List<Polygon> sides = new List<Polygon>();

            foreach (Polygon plg in polygons)
            {
                var plg2 = plg;
                double d = Math.Abs(plg2.normal.Dot(dir));
                if (d > 0.5)
                {
                    sides.Add(plg2);
                }
            }

            // Any count other than two throws; a dir at 45 degrees between two box axes matches
            // four faces, since cos 45 is about 0.707.
            if (sides.Count != 2) throw new Exception();

            var s1 = sides[0];
            var s2 = sides[1];
            Vector3d center = (s1.center.pos + s2.center.pos) / 2.0;

            // topdir carries s1 to the midplane; a clone of s1 shifted by it becomes the middle
            // face of both halves.
            Vector3d topdir = center - s1.center.pos;

            Polygon tops1 = (s1.Clone() as Polygon);
            for (int i = 0; i < tops1.points3.Count; ++i) tops1.points3[i].pos += topdir;

            // Both halves hold the middle face itself and share s1 and s2 with this proxy; the
            // middle face ends with bot as its host, since AddPolygon on the last proxy wins.
            PolyProxy top = new PolyProxy(s1, tops1);
            PolyProxy bot = new PolyProxy(tops1, s2);

            top.MakeBox();
            bot.MakeBox();

            return new List<PolyProxy>() { top, bot };
        }

        /// <summary>
        /// Get longest axis
        /// </summary>
        /// <returns></returns>
        public Vector3d GetLongestDirection()
        {
            // When extents tie, the later axis wins. For example, scale (2,2,1) gives (0,1,0).
            if (this.scale[0] > this.scale[1] && this.scale[0] > this.scale[2])
                return new Vector3d(1, 0, 0);
            else if (this.scale[1] > this.scale[2] && this.scale[1] >= this.scale[0])
                return new Vector3d(0, 1, 0);
            else return new Vector3d(0, 0, 1);
        }
        /// <summary>
        /// Sorts by depth, largest first: this depth 5 against other depth 2 gives Math.Sign(2 - 5)
        /// = -1, so the deeper proxy comes first.
        /// </summary>
        public int CompareTo(PolyProxy other)
        {
            return Math.Sign(other.depth - this.depth);
        }





        //COMPUTE (UPDATE) INFO


        /// <summary>
        /// Assign index for points
        /// </summary>
        public void AssignIndex()
        {
            // Numbers the 2D points 0, 1, 2 and so on in list order; points3 are left as they are.
            int index = 0;
            foreach (Point2 p in points)
            {
                p.index = index++;
            }
        }

        /// <summary>
        /// Compute Volume
        /// </summary>
        public void ComputeVolume()
        {
            // Treats the proxy as a prism: area of face 0 times the distance between corner 0 of
            // face 0 and corner 0 of face 1, which equals the height only when that edge is
            // perpendicular to the face.
            if (polygons.Count < 2) { volume = 0; return; }

            Polygon bottom = polygons[0];
            Polygon top = polygons[1];
            double height = (top.points3[0].pos - bottom.points3[0].pos).Length();

            int num = bottom.points3.Count;
            Vector3d bp = bottom.points3[0].pos;

            double sum = 0;
            // Fan triangulation from corner 0, which gives the area of a convex face. Example: a
            // unit square gives two triangles of 0.5, area 1, and with those corners 3 apart the
            // volume is 3.
            for (int i = 1; i < num - 1; ++i)
            {
                Vector3d p1 = bottom.points3[i].pos;
                Vector3d p2 = bottom.points3[i + 1].pos;

                sum += ((p1 - bp).Cross(p2 - bp)).Length() / 2;
            }
            this.volume = sum * height;
            
        }

        /// <summary>
        /// Compute center
        /// </summary>
        public void ComputeCenter()
        {
            // Plain mean of the corners; with no corners the double division is 0/0, so every
            // component is NaN.
            Vector3d sum = new Vector3d();
            foreach (Point3 p in points3)
            {
                sum += p.pos;
            }
            if (center == null) center = new Point3(sum/((double)points3.Count));
            else center.pos = sum / ((double)points3.Count);
            
        }

        /// <summary>
        /// Add polygon
        /// </summary>
        /// <param name="plg"></param>
        public void AddPolygon(Polygon plg)
        {
            // Also sets hostproxy, so a face added to a second proxy reports only the last one.
            polygons.Add(plg);
            plg.hostproxy = this;
        }

        public void Compute3DInfo()
        {
            // The center must come first, since the normal flip below measures each face against
            // it.
            ComputeCenter();

            Vector2d sum = new Vector2d();
            foreach (Point2 p in points)
            {
                sum += p.pos;
            }
            // center2 is the mean of the 2D points, kept as the same Point2 object once it exists.
            if (center2 != null) center2.pos = sum / points.Count;
            else center2 = new Point2(sum / points.Count);

            foreach (Polygon plg in polygons)
            {
                var plg2 = plg;
                plg2.ComputeCenter3();
                plg2.ComputeNormal();
                // Turns each face normal to point away from the proxy center, whatever the corner
                // order. For a box around the origin, a face at z = 1 with computed normal (0, 0,
                // -1) gives a dot of -1 and is flipped to (0, 0, 1).
                if (plg2.normal.Dot(plg2.center.pos - center.pos) < 0)
                    plg2.normal = new Vector3d() - plg2.normal;
                plg2.ComputeLocalFrame();
                plg2.ComputeLinesegmentsP3();
            }
            // Only six-faced proxies get extents and a frame; any other proxy keeps the values it
            // had before.
            if (polygons.Count == 6)
            {
                // Faces 2 and 4 and faces 3 and 5 are the side pairs and 0 and 1 the rings, so
                // each extent is the distance between a pair's centers; centers 3 apart give xlen
                // = 3.
                Vector3d xaxis = polygons[2].center.pos - polygons[4].center.pos;
                Vector3d yaxis = polygons[3].center.pos - polygons[5].center.pos;
                Vector3d zaxis = polygons[1].center.pos - polygons[0].center.pos;

                xlen = xaxis.Length();
                ylen = yaxis.Length();
                zlen = zaxis.Length();

                xaxis = xaxis.Normalize();
                zaxis = zaxis.Normalize();
                yaxis = yaxis.Normalize();

                scale = new Vector3d(xlen, ylen, zlen);
                frame = new CoordinateFrame(center.pos, xaxis, yaxis, zaxis);
            }


            // Runs last because it reads the face normals fixed above.
            ComputePointNormals();            
        }
                
        private void ComputePointNormals()
        {
            // Each corner normal is the normalized sum of the normals of every face holding that
            // corner; a box corner sums three faces.
            foreach (Point3 p3 in points3)
            {
                Vector3d normal = new Vector3d();
                foreach (Polygon plg in polygons)
                {
                    if (plg.points3.Contains(p3))
                    {
                        normal += plg.normal;
                    }
                }
                p3.normal = normal.Normalize();
            }
        }

        /// <summary>
        /// Create polygpn proxy based on pts and pts3
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="pts3"></param>
        protected void Create(Point2[] pts, Point3[] pts3)
        {
            // Appends to the existing lists, while the list overload below adopts the caller's
            // lists.
            points.AddRange(pts);
            points3.AddRange(pts3);

            // Build needs both lists filled with an even count: first half as one ring, second
            // half as the other; the points are numbered after the faces are made.
            Build();
            AssignIndex();
        }

        /// <summary>
        /// Create polygon proxy
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="pts3"></param>
        protected void Create(List<Point2> pts, List<Point3> pts3)
        {
            // The caller's lists become the proxy's own lists, not copies, so later edits show
            // through both.
            points = pts;
            points3 = pts3;

            Build();
            AssignIndex();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="pts3"></param>
        public PolyProxy(Point2[] pts, Point3[] pts3)
        {
            Create(pts, pts3);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="pts3"></param>
        public PolyProxy(List<Point2> pts, List<Point3> pts3)
        {
            Create(pts, pts3);
        }

        /// <summary>
        /// Create a box
        /// </summary>
        /// <param name="bot"></param>
        /// <param name="top"></param>
        public PolyProxy(Polygon bot, Polygon top)
        {
            // The two rings are joined first ring then second; they need equal corner counts for
            // the side faces to pair up.
            List<Point3> pts = new List<Point3>();
            pts.AddRange(bot.points3);
            pts.AddRange(top.points3);
            points3 = pts;

            int index = 0;
            // Point3.index is set to the position in points3.
            foreach (Point3 p3 in points3) p3.index = index++;

            AddPolygon(bot);
            AddPolygon(top);

            //find edge faces...
            int num = bot.points3.Count;
            // For i = 0 and 1 the side quad runs i to i+1, and from i = 2 the two ring corners
            // swap. A 4-corner ring gives edges 0-1, 1-2, 3-2 and 0-3 for faces 2 to 5, so face 2
            // sits across from face 4 and face 3 from face 5, the pairs Compute3DInfo and
            // EstablishOpposite use.
            for (int i = 0; i < num; ++i)
            {
                int index1 = i;
                int index2 = (i + 1) % num;

                if (i > 1) { index1 = (i + 1) % num; index2 = i; }


                Point3[] pts_idx = new Point3[] { 
                    bot.points3[index1],
                    bot.points3[index2],
                    top.points3[index2],
                    top.points3[index1]
                };
                
                var npro = new Polygon(pts_idx);
                AddPolygon(npro);

                
            }
            // The type ends as POLY here; only MakeBox sets CUBOID.
            this.type = ProxyType.POLY;
            Compute3DInfo();
        }

        
        
        /// <summary>
        /// Make a box
        /// </summary>
        public bool MakeBox()
        {

            // Needs exactly eight 2D points, four per ring; otherwise nothing changes and false is
            // returned.
            int num = this.points.Count;
            if (num != 8) return false;

            // Build rebuilds every face and sets POLY, so CUBOID has to be set after it;
            // EstablishOpposite returns early for any other type.
            Build();
            type = ProxyType.CUBOID;

            EstablishOpposite();
            EstablishHexagonIndices();
            return true;
        }
        

        /// <summary>
        /// Build 
        /// </summary>
        public void Build()
        {
            // First half of points and points3 becomes face 0 and second half face 1; an odd count
            // leaves the last point out of both rings, for example 9 points use 0 to 7.
            int num = points.Count;
            int num2 = num / 2;

            // Every face is thrown away, so data set on earlier faces, such as opposite links or
            // texture indices, is lost.
            polygons.Clear();
           
            //create the top and bottom faces
            Point2[] pts2 = new Point2[num2];
            for (int i = 0; i < num2; ++i) { pts2[i] = points[i]; }
                        
            Point3[] pts3 = new Point3[num2];
            for (int i = 0; i < num2; ++i) { pts3[i] = points3[i]; }
            Polygon top = new Polygon(pts2);
            top.points3.AddRange(pts3);



            for (int i = 0; i < num2; ++i) { pts2[i] = points[num2+i]; }
            for (int i = 0; i < num2; ++i) { pts3[i] = points3[num2+i]; }
            Polygon bot = new Polygon(pts2);
            bot.points3.AddRange(pts3);

            

            AddPolygon(top);
            AddPolygon(bot);


            //find edge faces...
            
            for (int i = 0; i < num2; ++i)
            {
                int index1 = i;
                int index2 = (i + 1) % num2;
                

                // Same edge order as the bot/top constructor, so with a four-corner ring faces 2
                // and 4 and faces 3 and 5 are opposite pairs.
                if (i > 1) { index1 = (i + 1) % num2; index2 = i; }

                Point2[] pts = new Point2[] { 
                    top.points.ElementAt(index1),
                    top.points.ElementAt(index2),
                    bot.points.ElementAt(index2), 
                    bot.points.ElementAt(index1)};
                Point3[] pts3m = new Point3[] { 
                    top.points3.ElementAt(index1), 
                    top.points3.ElementAt(index2),
                    bot.points3.ElementAt(index2), 
                    bot.points3.ElementAt(index1) };

                List<Point2> pts2mm = new List<Point2>();
                pts2mm.AddRange(pts);
                Polygon npro = new Polygon(pts2mm);
                npro.points3.AddRange(pts3m);
                AddPolygon(npro);


            }
            this.type = ProxyType.POLY;
            // Geometry is refreshed here, and since Build leaves the type as POLY, MakeBox sets
            // CUBOID only after this call.
            Compute3DInfo();
        }


        /// <summary>
        /// Compute opposite polygons
        /// </summary>
        private void EstablishOpposite()
        {
            // Links are set both ways using Build's face order: the rings 0 and 1, sides 2 and 4,
            // sides 3 and 5. With fewer than six faces ElementAt throws.
            if (type != ProxyType.CUBOID) return;

            //establish opposite relations
            polygons.ElementAt(0).opposite = polygons.ElementAt(1);
            polygons.ElementAt(1).opposite = polygons.ElementAt(0);

            polygons.ElementAt(2).opposite = polygons.ElementAt(4);
            polygons.ElementAt(4).opposite = polygons.ElementAt(2);

            polygons.ElementAt(3).opposite = polygons.ElementAt(5);
            polygons.ElementAt(5).opposite = polygons.ElementAt(3);
        }

        private void EstablishHexagonIndices()
        {
            // Fixed corner indices 4, 0, 1, 2, 6, 7 into the eight-corner box; the list is
            // replaced on each call.
            hexagonindice = new List<int>();
            hexagonindice.Add(4);
            hexagonindice.Add(0);
            hexagonindice.Add(1);
            hexagonindice.Add(2);
            hexagonindice.Add(6);
            hexagonindice.Add(7);
        }
    }

    public class GCProxy : PolyProxy
    {
        /// <summary>
        /// Builds a stack of rings: each ring's corners go into points3 in order, and each ring is
        /// added as a face followed by the side quads joining it to the next. Three rings of n
        /// corners give faces ring 0, n sides, ring 1, n sides, ring 2. No geometry is computed
        /// here, so center and normals stay unset until Compute3DInfo is called.
        /// </summary>
        public GCProxy(List<Polygon> plgs)
        {
            points3 = new List<Point3>();
            foreach (Polygon ply in plgs)
            {
                Polygon ppp = ply;
                points3.AddRange(ppp.points3);
            }

            // An empty list makes the final plgs[num - 1] read index -1, which throws.
            int num = plgs.Count;
            for (int i = 0; i < num - 1; ++i)
            {
                Polygon p1 = plgs[i];
                Polygon p2 = plgs[i + 1];

                AddPolygon(p1);


                // The corner count comes from p1, so p2 needs at least as many corners.
                int num2 = p1.points3.Count;
                for (int j = 0; j < num2; ++j)
                {
                    int index1 = j;
                    int index2 = (j + 1) % num2;


                    // Same swap from j = 2 on as in Build, so a four-corner ring pairs the side
                    // quads the same way.
                    if (j > 1) { index1 = (j + 1) % num2; index2 = j; }


                    Point3[] pts3m = new Point3[] { 
                        p1.points3[index1], 
                        p1.points3[index2],
                        p2.points3[index2], 
                        p2.points3[index1] };

                    var npro = new Polygon(pts3m);
                    AddPolygon(npro);


                }
            }

            AddPolygon(plgs[num - 1]);
        }
    }
    
    /// <summary>
    /// Base for drag handles: start and end hold the drag points, GetTransformation turns them into
    /// a Transform, and the base version returns a default Transform.
    /// </summary>
    public class Metaphor
    {
        public Vector3d axis;
        public Vector2d screendir; //screen direction
        /// <summary>
        /// 0 for translation and 1 for rotation, as the subclass constructors set it.
        /// </summary>
        public int type = 0;
        public bool visible = true;

        public Point3 start;
        public Point3 end;
        public Point3 center = null;

        /// <summary>
        /// Drawing points: the two ends of a translation arrow, or the samples of a rotation
        /// circle.
        /// </summary>
        public Vector3d[] points = null;

        public Metaphor(){}
        
        /// <summary>
        /// With start and end cleared, both subclasses return the identity until new points are
        /// set.
        /// </summary>
        public void ReleaseMetaphorPoints()
        {
            start = end = null;
        }

        public virtual Transform GetTransformation() { return new Transform(); }
    }

    public class RotationMetaphor : Metaphor
    {
        public double radius = 0;

        /// <summary>
        /// num is the number of samples on the drawn circle; Compute fills them right away.
        /// </summary>
        public RotationMetaphor(Vector3d c, Vector3d axis, double radius, int num)
        {
            type = 1;
            this.center = new Point3(c);
            this.axis = axis;
            this.radius = radius;
            points = new Vector3d[num];
            Compute();
        }


        

        public override Transform GetTransformation()
        {
            TransformStyle style = TransformStyle.Rotation;
            if (start == null || end == null)
            {
                return new Transform(Matrix4d.IdentityMatrix(), style);
            }
            else
            {
                



                // The rotation turns start's offset from the center onto end's offset about their
                // cross product. Example: center at the origin, start (1,0,0) and end (0,1,0) give
                // axis (0,0,1) and angle acos(0), 90 degrees.
                Vector3d painful = start.pos - center.pos;
                
                Vector3d dragged = end.pos - center.pos;
                Vector3d rotaxis = painful.Cross(dragged);

                // Parallel, opposite or zero offsets leave no usable axis, as do NaN values from
                // the cross product, so the identity is returned.
                if (Double.IsNaN(rotaxis.x) || rotaxis.Length() < 0.00000001)
                {
                    style = TransformStyle.Rotation;
                    return new Transform(Matrix4d.IdentityMatrix(), style);
                }

                rotaxis = rotaxis.Normalize();

                // A dot of unit vectors can drift just past -1 or 1 through rounding, where
                // Math.Acos returns NaN, so it is clamped first.
                double max = painful.Normalize().Dot(dragged.Normalize());
                if (max < -1) max = -1;
                else if (max > 1) max = 1;
                Matrix4d mat = Matrix4d.RotationMatrix(rotaxis, Math.Acos(max));
                return new Transform(mat, style);
            }
        }
                
        /// <summary>
        /// Compute points
        /// </summary>
        public void Compute()
        {
            // (-y, x, 0) is perpendicular to the axis; when the axis lies along z that vector is
            // zero, so the x axis is used instead.
            Vector3d xaxis = new Vector3d(-axis.y, axis.x, 0);
            xaxis = xaxis.Normalize();

            if (axis.x == 0 && axis.y == 0)
            {
                xaxis = new Vector3d(1, 0, 0);
            }


            int num = points.Length;
            // Samples are evenly spaced: 4 points give a step of 90 degrees, so the start
            // direction is turned by 0, 90, 180 and 270 degrees about axis, each placed radius
            // from the center.
            double step = Math.PI * 2 / num;

            for (int angleindex = 0; angleindex < num; angleindex++)
            {
                double angle = angleindex * step;


                Matrix4d mat = Matrix4d.RotationMatrix(axis, angle);
                Matrix3d mat3 = mat.ToMatrix3d();
                Vector3d dir = mat3 * xaxis;
                points[angleindex] = center.pos + dir * radius;
            }


        }
    }

    /// <summary>
    /// Translate metaphor
    /// </summary>
    public class TranslationMetaphor : Metaphor
    {
        public double length=0;

        /// <summary>
        /// The arrow runs from c to c + axis * length. start begins at c and end stays null until
        /// set, so GetTransformation returns the identity until then.
        /// </summary>
        public TranslationMetaphor(Vector3d c, Vector3d axis, double length)
        {
            type = 0;

            this.length = length;
            this.center = new Point3(c);
            this.axis = axis;
            this.points = new Vector3d[2];
            points[0] = c;
            points[1] = c + axis * length;
            start = new Point3(c);
        }
        public override Transform GetTransformation()
        {
            TransformStyle style = TransformStyle.Translation;
            if (start == null || end == null)
            {
                return new Transform(Matrix4d.IdentityMatrix(), style);
            }
            else
                return new Transform(Matrix4d.TranslationMatrix(end.pos - start.pos), style);
        }

        /// <summary>
        /// Redraws the arrow from the current center; the Transform uses start and end only, not
        /// these points.
        /// </summary>
        public void Update()
        {
            points[0] = center.pos;
            points[1] = center.pos + axis * length;
        }
    }


    /// <summary>
    /// Groups an object's handles so that they move together with one shared center.
    /// </summary>
    public class RigidTransMetaphor
    {


        public Point3 center = null;
        public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();
        public List<RotationMetaphor> rotatmetaphors = new List<RotationMetaphor>();

        public RigidTransMetaphor(Vector3d center)
        {
            this.center = new Point3(center);
        }

        public void AddMetaphor(TranslationMetaphor mtphor)
        {
            transmetaphors.Add(mtphor);
        }

        public void AddMetaphor(RotationMetaphor mtphor)
        {
            rotatmetaphors.Add(mtphor);
        }

        /// <summary>
        /// Translation
        /// </summary>
        /// <param name="t"></param>
        public void Translate(Vector3d t)
        {
            // Offsets are taken from oldpos, so repeated calls each replace the last offset
            // instead of adding to it, until TranslateUpdate commits. Only centers move here;
            // arrows and circles are redrawn in TranslateUpdate.
            center.pos = center.oldpos + t;
            foreach (TranslationMetaphor tp in transmetaphors)
            {
                tp.center.pos = tp.center.oldpos + t;
            }
            foreach (RotationMetaphor rp in rotatmetaphors)
            {
                rp.center.pos = rp.center.oldpos + t;
            }

        }



        /// <summary>
        /// Update 
        /// </summary>
        public void TranslateUpdate()
        {
            // Commits the moved centers as the new old positions, then redraws the handles: arrows
            // through Update and circles through Compute.
            center.UpdateOldPos();
            foreach (TranslationMetaphor tp in transmetaphors)
            {
                tp.center.UpdateOldPos();
                // After commit, each handle's start is reset to its new center, so the next drag
                // measures from there; a released handle gets a new start there.
                if (tp.start == null) tp.start = new Point3(tp.center.pos); else tp.start.pos = tp.center.pos;
                tp.Update();
            }
            foreach (RotationMetaphor rp in rotatmetaphors)
            {
                rp.center.UpdateOldPos();
                // A rotation handle that was never dragged has no start.
                if (rp.start != null)
                    rp.start.pos = rp.center.pos;
                rp.Compute();
            }

        }

    }
}
