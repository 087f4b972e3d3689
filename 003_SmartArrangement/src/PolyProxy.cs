/*
 * Represents an object as a closed prism proxy: the 3D corner list is split in half into a bottom
 * loop and a top loop, which Make or the two-polygon constructor turn into polygons 0 and 1 plus
 * one quad side per edge. Compute3DInfo then derives the center, outward face normals and
 * per-corner normals. When there are exactly six faces it also derives the half-extents and the
 * local frame that Contains and the intersection tests rely on. Transform and TransFromOld move
 * the corners and re-run Compute3DInfo. Clone copies the geometry with shared corners rewired to
 * the copies, and CompareTo orders proxies by depth, larger first.
 */
using MyGeometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SmartArrangement
{
	public class PolyProxy : ICloneable, IComparable<PolyProxy>
	{
		public List<int> enclosingindex = null;

		public List<Vector2d> srctxtpos = null;

		/// <summary>
		/// Distance between the centers of faces 2 and 4, set by Compute3DInfo only when there are
		/// six faces; ylen uses faces 3 and 5, and zlen uses the bottom and top.
		/// </summary>
		public double xlen;

		public double ylen;

		public double zlen;

		public Mesh mesh = null;

		/// <summary>
		/// Half-extents; Compute3DInfo sets it to half of xlen, ylen and zlen for six-face proxies.
		/// </summary>
		public Vector3d scale;

		public Vector3d cylindicalScale;

		public Vector3d cylindicalAxis;

		public double cylindicalRadius;

		public ProxyType type = ProxyType.CUBOID;

		public bool isfixed = false;

		public bool deleted = false;

		public bool occuluded = false;

		public PolyProxy jointproxy = null;

		public List<PolyProxy> mirrorsymmetry = new List<PolyProxy>();

		public List<Symmetry> symmelement = new List<Symmetry>();

		public List<Symmetry> symmplanes = null;

		public bool isjointhoster = false;

		public LineSegment jointline = null;

		public bool excluedforpropagation = false;

		public int maxlevel = 0;

		/// <summary>
		/// Created on the first AddKid and null until then.
		/// </summary>
		public List<PolyProxy> kids = null;

		public int groupindex = -1;

		public int index = -1;

		public int segindex = -1;

		public int refindex = -1;

		public int tmpindex = -1;

		public int level = 0;

		public double fittingcost = 0.0;

		public CoordinateFrame frame = null;

		public List<TranslationMetaphor> transmetaphors = new List<TranslationMetaphor>();

		public RotationMetaphor rotationmetaphor = null;

		public List<Polygon> bendingslices = null;

		public List<PolyProxy> slicingboxes = null;

		public Vector2d[] vps = null;

		public Hull convexhull = null;

		public int attachindex = 0;

		public int prevattachindex = 0;

		public bool visited = false;

		/// <summary>
		/// Stays -1 until ComputeVolume runs.
		/// </summary>
		public double volume = -1.0;

		/// <summary>
		/// Sort key for CompareTo.
		/// </summary>
		public double depth = 0.0;

		public List<int> hexagonindice = null;

		public List<Polygon> txtquads = null;

		public List<LineSegment> enclosingimglines = null;

		public Quad srcenclosingtxtquad = null;

		public Quad tarenclosingtxtquad = null;

		/// <summary>
		/// Index 0 is the bottom loop, 1 the top loop, then one side quad per bottom edge.
		/// </summary>
		public List<Polygon> polygons = new List<Polygon>();

		public List<Point2> points = new List<Point2>();

		/// <summary>
		/// First half is the bottom loop, second half the top loop, in matching order.
		/// </summary>
		public List<Point3> points3 = new List<Point3>();

		/// <summary>
		/// ComputeCenter updates this object in place once it exists, so references held elsewhere
		/// keep tracking the center.
		/// </summary>
		public Point3 center;

		public Point2 center2;

		public List<Point3> sampledPointsOnBox = new List<Point3>();

		public List<Vector3d> sampledPointsOnBox_visual = new List<Vector3d>();

		public List<Point[]> objprofile = null;

		public PolyProxy onproxy = null;

		public Polygon attachingFace = null;

		public MeshComponent meshComponent = null;

		public List<PolyProxy> onobjects = null;

		public PolyProxy()
		{
		}

		/// <summary>
		/// The arrays are appended to the initially empty lists, so neither may be null.
		/// </summary>
		public PolyProxy(Point2[] pts, Point3[] pts3)
		{
			Create(pts, pts3);
		}

		/// <summary>
		/// Adopts the given lists themselves, not copies; later changes to them show in this proxy.
		/// </summary>
		public PolyProxy(List<Point2> pts, List<Point3> pts3)
		{
			Create(pts, pts3);
		}

		/// <summary>
		/// Bottom and top must have the same point count; each point's index is set to its place in
		/// points3.
		/// </summary>
		public PolyProxy(Polygon bot, Polygon top)
		{
			List<Point3> list = new List<Point3>();
			list.AddRange(bot.points3);
			list.AddRange(top.points3);
			points3 = list;
			int num = 0;
			foreach (Point3 item in points3)
			{
				// Overwrites each point's index, so points used by two proxies keep the index from
				// whichever proxy was built last.
				item.index = num++;
			}
			AddPolygon(bot);
			AddPolygon(top);
			int count = bot.points3.Count;
			for (int i = 0; i < count; i++)
			{
				int num2 = i;
				int num3 = (i + 1) % count;
				// For i above 1 the edge runs backwards; with four points the sides use edges 0-1,
				// 1-2, 3-2 and 0-3, which makes faces 2/4 and 3/5 the opposite pairs.
				if (i > 1)
				{
					num2 = (i + 1) % count;
					num3 = i;
				}
				Point3[] pts3 = new Point3[4] { bot.points3[num2], bot.points3[num3], top.points3[num3], top.points3[num2] };
				Polygon plg = new Polygon(pts3);
				AddPolygon(plg);
			}
			type = ProxyType.POLY;
			// Compute3DInfo replaces this frame when the result has exactly six faces, so these
			// axes remain only for other face counts of at least five.
			EstablishLocalFrame();
			Compute3DInfo();
		}

		public PolyProxy(Vector3d c, Vector3d s, Vector3d o1, Vector3d o2, Vector3d o3)
		{
			center = new Point3(c);
			scale = s;
			// Sign pattern of the eight corners: rows 0-3 form the bottom loop at z = -1, rows 4-7
			// the top loop at z = +1.
			double[,] array = new double[8, 3]
			{
				{ -1.0, -1.0, -1.0 },
				{ -1.0, 1.0, -1.0 },
				{ 1.0, 1.0, -1.0 },
				{ 1.0, -1.0, -1.0 },
				{ -1.0, -1.0, 1.0 },
				{ -1.0, 1.0, 1.0 },
				{ 1.0, 1.0, 1.0 },
				{ 1.0, -1.0, 1.0 }
			};
			Matrix3d right = new Matrix3d(o1, o2, o3);
			Matrix3d left = Matrix3d.IdentityMatrix();
			List<Point3> list = new List<Point3>();
			for (int i = 0; i < 8; i++)
			{
				// left becomes the diagonal sign matrix for corner i, so each corner is the
				// orientation matrix times the sign-flipped scale, offset by c; row 2 with s =
				// (1,2,3) gives (1,2,-3) before rotation.
				left[0, 0] = array[i, 0];
				left[1, 1] = array[i, 1];
				left[2, 2] = array[i, 2];
				Vector3d pos = right * left * s + c;
				list.Add(new Point3(pos));
			}
			// Passing null 2D points leaves points null, so Make builds faces without 2D points
			// and AssignIndex does nothing.
			Create(null, list);
			// Make's Compute3DInfo overwrites center with the corner average and scale with half
			// face distances; these lines restore the given values.
			center.pos = c;
			scale = s;
		}

		protected void Create(Point2[] pts, Point3[] pts3)
		{
			points.AddRange(pts);
			points3.AddRange(pts3);
			Make();
			AssignIndex();
		}

		protected void Create(List<Point2> pts, List<Point3> pts3)
		{
			points = pts;
			points3 = pts3;
			Make();
			AssignIndex();
		}

		public void ComputeSymmetryPlanes()
		{
			symmplanes = new List<Symmetry>();
			Polygon polygon = polygons[0];
			int count = polygon.points3.Count;
			// Uses the bottom loop's point count; with an odd count the list stays empty.
			if (count % 2 != 0)
			{
				Console.WriteLine("no mirror symmetry palnes for this proxy!");
			}
			else
			{
				// Pairs side face i+2 with face i+2+count/2 and puts a plane through the midpoint
				// of their centers, normal to the first face; a four-sided prism gives the pairs
				// 2/4 and 3/5.
				int num = count / 2;
				for (int i = 0; i < num; i++)
				{
					int num2 = i + 2;
					int index = num2 + num;
					Polygon polygon2 = polygons[num2];
					Polygon polygon3 = polygons[index];
					Symmetry item = new Symmetry((polygon2.center.pos + polygon3.center.pos) / 2.0, polygon2.normal);
					symmplanes.Add(item);
				}
			}
		}

		/// <summary>
		/// Applies tran about the pivot c as p' = tran(p - c) + c. The difference has w = 0, so any
		/// translation in tran has no effect here. frame is not transformed; Compute3DInfo rebuilds
		/// it only for six-face proxies.
		/// </summary>
		public void Transform(Matrix4d tran, Vector3d c)
		{
			Vector4d right = new Vector4d(c, 1.0);
			for (int i = 0; i < points3.Count; i++)
			{
				Vector3d pos = points3[i].pos;
				Vector4d vector4d = new Vector4d(pos, 1.0);
				vector4d = tran * (vector4d - right) + right;
				points3[i].pos[0] = vector4d.x;
				points3[i].pos[1] = vector4d.y;
				points3[i].pos[2] = vector4d.z;
			}
			Compute3DInfo();
		}

		/// <summary>
		/// Applies tran directly to each corner, translation included, then rebuilds the derived
		/// data.
		/// </summary>
		public void Transform(Matrix4d tran)
		{
			for (int i = 0; i < points3.Count; i++)
			{
				Vector3d pos = points3[i].pos;
				Vector4d vector4d = new Vector4d(pos, 1.0);
				vector4d = tran * vector4d;
				points3[i].pos[0] = vector4d.x;
				points3[i].pos[1] = vector4d.y;
				points3[i].pos[2] = vector4d.z;
			}
			Compute3DInfo();
		}

		/// <summary>
		/// Like the pivot Transform, but it starts from each point's oldpos, so repeated calls
		/// replace rather than stack earlier results until oldpos changes.
		/// </summary>
		public void TransFromOld(Matrix4d tran, Vector3d c)
		{
			Vector4d right = new Vector4d(c, 1.0);
			for (int i = 0; i < points3.Count; i++)
			{
				Vector3d oldpos = points3[i].oldpos;
				Vector4d vector4d = new Vector4d(oldpos, 1.0);
				vector4d = tran * (vector4d - right) + right;
				points3[i].pos[0] = vector4d.x;
				points3[i].pos[1] = vector4d.y;
				points3[i].pos[2] = vector4d.z;
			}
			Compute3DInfo();
		}

		/// <summary>
		/// Also calls frame.TransformOld with the same matrix, which the pivot overload does not,
		/// so frame must be non-null.
		/// </summary>
		public void TransFromOld(Matrix4d tran)
		{
			for (int i = 0; i < points3.Count; i++)
			{
				Vector3d oldpos = points3[i].oldpos;
				Vector4d vector4d = new Vector4d(oldpos, 1.0);
				vector4d = tran * vector4d;
				points3[i].pos[0] = vector4d.x;
				points3[i].pos[1] = vector4d.y;
				points3[i].pos[2] = vector4d.z;
			}
			frame.TransformOld(tran);
			Compute3DInfo();
		}

		public void Update3DPos()
		{
			// Calls UpdateOldPos on the center and on every corner; TransFromOld reads oldpos.
			center.UpdateOldPos();
			foreach (Point3 point in points3)
			{
				point.UpdateOldPos();
			}
		}

		public void Update()
		{
			// Order matters: oldpos is refreshed first, then the frame, then derived data is
			// rebuilt from the current corners.
			Update3DPos();
			frame.Update();
			Compute3DInfo();
		}

		public double GetVolume()
		{
			// Multiplies the scale components; with half-extents from Compute3DInfo, a 2 x 4 x 6
			// box gives 1*2*3 = 6.
			return scale.x * scale.y * scale.z;
		}

		public void AddKid(PolyProxy px)
		{
			if (kids == null)
			{
				kids = new List<PolyProxy>();
			}
			kids.Add(px);
		}

		public void RemoveKid(PolyProxy px)
		{
			if (kids != null)
			{
				kids.Remove(px);
			}
		}

		public bool IntersectRoom(PolyProxy room)
		{
			// Reads the room limits from corners 0, 2 and 4 (x, y, z). It returns true once any
			// corner has the opposite sign to a limit or exceeds its magnitude by more than
			// 0.0001. With room x = 5, corners at x = -1 or 5.01 count and 5.00005 does not; a
			// zero limit allows only values within 0.0001 of zero.
			double x = room.points3[0].pos.x;
			double y = room.points3[2].pos.y;
			double z = room.points3[4].pos.z;
			foreach (Point3 point in points3)
			{
				if (point.pos.x * x < 0.0 || Math.Abs(point.pos.x) > Math.Abs(x) + 0.0001 || point.pos.y * y < 0.0 || Math.Abs(point.pos.y) > Math.Abs(y) + 0.0001 || point.pos.z * z < 0.0 || Math.Abs(point.pos.z) > Math.Abs(z) + 0.0001)
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// detect the collision between two bounding boxes
        /// </summary>
		public bool Intersect(PolyProxy another)
		{
			// Tests corners only: true when a corner of either proxy lies strictly inside the
			// other, so boxes that merely touch, or cross without enclosing a corner, give false.
			foreach (Point3 point in points3)
			{
				Point3 point2 = point;
				if (another.Contains(point2.pos))
				{
					return true;
				}
			}
			foreach (Point3 point3 in another.points3)
			{
				Point3 point4 = point3;
				if (Contains(point4.pos))
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// check intersection between one bounding box and one mesh
        /// </summary>
		public int IntersectPoly(PolyProxy another)
		{
			// Returns 1 if a corner of this lies inside another, else 2 if a corner of another
			// lies inside this, else 0; the first case wins when both hold.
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
        /// check ntersection between one bounding box and one mesh by sampled points on mesh's surface
        /// </summary>
		public bool Intersect_new(PolyProxy another)
		{
			// Same two-way test over sampledPointsOnBox; empty sample lists give false.
			foreach (Point3 item in sampledPointsOnBox)
			{
				Point3 point = item;
				if (another.Contains(point.pos))
				{
					return true;
				}
			}
			foreach (Point3 item2 in another.sampledPointsOnBox)
			{
				Point3 point2 = item2;
				if (Contains(point2.pos))
				{
					return true;
				}
			}
			return false;
		}

		public bool Contains(Vector3d p)
		{
			// Works in the frame's local coordinates, so frame, xlen, ylen and zlen must be set;
			// Compute3DInfo does so for six faces. Each coordinate must be more than 0.0001 inside
			// the half-length. With xlen = 2, |x| must be under 0.9999, so points on a face count
			// as outside.
			Vector3d pointLocalCoord = frame.GetPointLocalCoord(p);
			double num = Math.Abs(pointLocalCoord.x) - xlen / 2.0;
			double num2 = Math.Abs(pointLocalCoord.y) - ylen / 2.0;
			double num3 = Math.Abs(pointLocalCoord.z) - zlen / 2.0;
			return num < -0.0001 && num2 < -0.0001 && num3 < -0.0001;
		}

		public void AddOnObject(PolyProxy px)
		{
			if (onobjects == null)
			{
				onobjects = new List<PolyProxy>();
			}
			onobjects.Add(px);
		}

		public void Make()
		{
			// Throws a bare Exception when there is no 3D point list.
			if (points3 == null)
			{
				throw new Exception();
			}
			int count = points3.Count;
			// Integer halving: with seven points, 0-2 form the bottom, 3-5 the top, and point 6 is
			// ignored.
			int num = count / 2;
			// Clearing lets repeated calls rebuild the faces from the current points.
			polygons.Clear();
			Point3[] array = new Point3[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = points3[i];
			}
			Point2[] pts = null;
			if (points != null)
			{
				pts = new Point2[num];
				for (int i = 0; i < num; i++)
				{
					pts[i] = points[i];
				}
			}
			Polygon polygon = new Polygon(pts);
			// AddRange copies the array's references into the list, so reusing the array for the
			// top loop below leaves the bottom intact.
			polygon.points3.AddRange(array);
			if (points != null)
			{
				pts = new Point2[num];
				for (int i = 0; i < num; i++)
				{
					pts[i] = points[num + i];
				}
			}
			for (int i = 0; i < num; i++)
			{
				array[i] = points3[num + i];
			}
			Polygon polygon2 = new Polygon(pts);
			polygon2.points3.AddRange(array);
			AddPolygon(polygon);
			AddPolygon(polygon2);
			for (int i = 0; i < num; i++)
			{
				int num2 = i;
				int num3 = (i + 1) % num;
				// Same edge winding as the two-polygon constructor, so side faces 2/4 and 3/5 come
				// out opposite for four-point loops.
				if (i > 1)
				{
					num2 = (i + 1) % num;
					num3 = i;
				}
				Point2[] pts2 = null;
				if (points != null)
				{
					pts2 = new Point2[4]
					{
						polygon.points[num2],
						polygon.points[num3],
						polygon2.points[num3],
						polygon2.points[num2]
					};
				}
				Point3[] pts3 = new Point3[4]
				{
					polygon.points3[num2],
					polygon.points3[num3],
					polygon2.points3[num3],
					polygon2.points3[num2]
				};
				Polygon plg = new Polygon(pts2);
				plg.points3.AddRange(pts3);
				AddPolygon(plg);
			}
			// Make always marks the result POLY; MakeBox sets CUBOID afterwards.
			type = ProxyType.POLY;
			Compute3DInfo();
		}

		public bool MakeBox()
		{
			// Requires exactly eight 2D points, not 3D ones, and otherwise returns false and
			// changes nothing. CUBOID must be set before EstablishOpposite, which returns early
			// for any other type.
			int count = points.Count;
			if (count != 8)
			{
				return false;
			}
			Make();
			type = ProxyType.CUBOID;
			EstablishOpposite();
			EstablishHexagonIndices();
			return true;
		}

		public void AssignIndex()
		{
			if (points == null)
			{
				return;
			}
			int num = 0;
			foreach (Point2 point in points)
			{
				point.index = num++;
			}
		}

		public void ComputeVolume()
		{
			// Prism volume is the bottom area, summed as a fan of triangles from its first corner,
			// times the distance between the first bottom and first top corner. A unit-square
			// bottom with the top 2 above gives (0.5 + 0.5) * 2 = 2.
			if (polygons.Count < 2)
			{
				volume = 0.0;
				return;
			}
			Polygon polygon = polygons[0];
			Polygon polygon2 = polygons[1];
			double num = (polygon2.points3[0].pos - polygon.points3[0].pos).Length();
			int count = polygon.points3.Count;
			Vector3d pos = polygon.points3[0].pos;
			double num2 = 0.0;
			for (int i = 1; i < count - 1; i++)
			{
				Vector3d pos2 = polygon.points3[i].pos;
				Vector3d pos3 = polygon.points3[i + 1].pos;
				num2 += (pos2 - pos).Cross(pos3 - pos).Length() / 2.0;
			}
			volume = num2 * num;
		}

		public void ComputeCenter()
		{
			Vector3d vector3d = default(Vector3d);
			foreach (Point3 point in points3)
			{
				vector3d += point.pos;
			}
			// Keeps an existing center object, so holders of it see the new position.
			if (center == null)
			{
				center = new Point3(vector3d / points3.Count);
			}
			else
			{
				center.pos = vector3d / points3.Count;
			}
		}

		public void AddPolygon(Polygon plg)
		{
			polygons.Add(plg);
			plg.hostproxy = this;
		}

		public void Compute3DInfo()
		{
			ComputeCenter();
			Vector2d vector2d = default(Vector2d);
			if (points != null)
			{
				foreach (Point2 point in points)
				{
					vector2d += point.pos;
				}
				if (center2 != null)
				{
					center2.pos = vector2d / points.Count;
				}
				else
				{
					center2 = new Point2(vector2d / points.Count);
				}
			}
			foreach (Polygon polygon in polygons)
			{
				polygon.ComputeCenter3();
				polygon.ComputeNormal();
				// Flips any normal that points toward the proxy center, so face normals point
				// outward for convex shapes.
				if (polygon.normal.Dot(polygon.center.pos - center.pos) < 0.0)
				{
					polygon.normal = new Vector3d() - polygon.normal;
				}
				polygon.ComputeLocalFrame();
				polygon.ComputeLinesegmentsP3();
			}
			// Six faces are treated as a box: x runs from face 4 to face 2, y from face 5 to face
			// 3, and z from bottom to top. Lengths are center distances, and the frame axes are
			// normalized but not orthogonalized.
			if (polygons.Count == 6)
			{
				Vector3d vector3d = polygons[2].center.pos - polygons[4].center.pos;
				Vector3d vector3d2 = polygons[3].center.pos - polygons[5].center.pos;
				Vector3d vector3d3 = polygons[1].center.pos - polygons[0].center.pos;
				xlen = vector3d.Length();
				ylen = vector3d2.Length();
				zlen = vector3d3.Length();
				vector3d = vector3d.Normalize();
				vector3d3 = vector3d3.Normalize();
				vector3d2 = vector3d2.Normalize();
				scale = new Vector3d(xlen / 2.0, ylen / 2.0, zlen / 2.0);
				frame = new CoordinateFrame(center.pos, vector3d, vector3d2, vector3d3);
			}
			ComputePointNormals();
		}

		private void ComputePointNormals()
		{
			// Each corner's normal is the normalized sum of the normals of the faces that hold it,
			// matched by reference.
			foreach (Point3 point in points3)
			{
				Vector3d vector3d = default(Vector3d);
				foreach (Polygon polygon in polygons)
				{
					if (polygon.points3.Contains(point))
					{
						vector3d += polygon.normal;
					}
				}
				point.normal = vector3d.Normalize();
			}
		}

		private void EstablishOpposite()
		{
			if (type != ProxyType.CUBOID)
			{
				return;
			}
			// Face 2 is set to point at 4, and face 4 at 2.
			polygons[0].opposite = polygons[1];
			polygons[1].opposite = polygons[0];
			polygons[2].opposite = polygons[4];
			polygons[4].opposite = polygons[2];
			polygons[3].opposite = polygons[5];
			polygons[5].opposite = polygons[3];
		}

		private void EstablishHexagonIndices()
		{
			hexagonindice = new List<int>();
			hexagonindice.Add(4);
			hexagonindice.Add(0);
			hexagonindice.Add(1);
			hexagonindice.Add(2);
			hexagonindice.Add(6);
			hexagonindice.Add(7);
		}

		private void EstablishLocalFrame()
		{
			// Needs at least five faces. z points from bottom to top, x from face 2 to face 4 (the
			// reverse of Compute3DInfo's x), and y = z × x.
			if (polygons == null || polygons.Count < 5)
			{
				return;
			}
			ComputeCenter();
			foreach (Polygon polygon in polygons)
			{
				polygon.ComputeCenter3();
			}
			Vector3d vector3d = polygons[1].center.pos - polygons[0].center.pos;
			Vector3d vector3d2 = polygons[4].center.pos - polygons[2].center.pos;
			vector3d = vector3d.Normalize();
			vector3d2 = vector3d2.Normalize();
			Vector3d vector3d3 = vector3d.Cross(vector3d2).Normalize();
			frame = new CoordinateFrame(center.pos, vector3d2, vector3d3, vector3d);
		}

		public object Clone()
		{
			// Copies points and faces, then points each cloned face at the cloned corners by their
			// index in points3, so corners shared between faces stay shared in the copy. points
			// must be non-null. Apart from geometry, only the attach indices, center, index, type,
			// texture quads and frame carry over.
			PolyProxy polyProxy = new PolyProxy();
			List<Point2> list = new List<Point2>();
			List<Point3> list2 = new List<Point3>();
			foreach (Point2 point in points)
			{
				list.Add(point.Clone() as Point2);
			}
			foreach (Point3 point2 in points3)
			{
				list2.Add(point2.Clone() as Point3);
			}
			polyProxy.points = list;
			polyProxy.points3 = list2;
			List<Polygon> list3 = new List<Polygon>();
			foreach (Polygon polygon in polygons)
			{
				Polygon polygon2 = polygon;
				list3.Add(polygon2.Clone() as Polygon);
			}
			int num = 0;
			foreach (Polygon polygon3 in polygons)
			{
				Polygon polygon2 = polygon3;
				Polygon polygon4 = list3[num];
				for (int i = 0; i < polygon2.points3.Count; i++)
				{
					int index = points3.IndexOf(polygon2.points3[i]);
					polygon4.points3[i] = list2[index];
				}
				num++;
			}
			polyProxy.polygons = list3;
			foreach (Polygon item in list3)
			{
				Polygon polygon3 = item;
				polygon3.hostproxy = polyProxy;
			}
			polyProxy.prevattachindex = (polyProxy.attachindex = attachindex);
			polyProxy.center = new Point3(center.pos);
			polyProxy.index = index;
			polyProxy.type = type;
			polyProxy.txtquads = new List<Polygon>();
			if (txtquads != null)
			{
				foreach (Polygon txtquad in txtquads)
				{
					Polygon polygon2 = txtquad;
					// Texture quads are found by position in polygons, so each must be one of this
					// proxy's faces.
					int index2 = polygons.IndexOf(polygon2);
					Polygon polygon4 = polyProxy.polygons[index2];
					polygon4.textureindex = polygon2.textureindex;
					polyProxy.txtquads.Add(polygon4);
				}
			}
			// Compute3DInfo replaces this copied frame when the clone has six faces.
			polyProxy.frame = new CoordinateFrame(frame.o, frame.x, frame.y, frame.z);
			polyProxy.Compute3DInfo();
			return polyProxy;
		}

		public static void OptimizeBox(PolyProxy box, Vector3d c, double xlen, double ylen, double zlen)
		{
			Vector3d vector3d = box.polygons[2].center.pos - box.polygons[4].center.pos;
			Vector3d vector3d2 = box.polygons[3].center.pos - box.polygons[5].center.pos;
			Vector3d right = box.polygons[1].center.pos - box.polygons[0].center.pos;
			int num = ((!(box.polygons[2].normal.Dot(box.polygons[4].normal) < 0.0)) ? 1 : (-1));
			Vector3d vector3d3 = box.polygons[2].normal + box.polygons[4].normal * num;
			Vector3d vector3d4 = vector3d3.Normalize();
			if (vector3d4.Dot(vector3d) < 0.0)
			{
				vector3d3 = default(Vector3d);
				vector3d4 = vector3d3 - vector3d4;
			}
			num = ((!(box.polygons[3].normal.Dot(box.polygons[5].normal) < 0.0)) ? 1 : (-1));
			vector3d3 = box.polygons[3].normal + box.polygons[5].normal * num;
			Vector3d vector3d5 = vector3d3.Normalize();
			if (vector3d5.Dot(vector3d2) < 0.0)
			{
				vector3d3 = default(Vector3d);
				vector3d5 = vector3d3 - vector3d5;
			}
			num = ((!(box.polygons[1].normal.Dot(box.polygons[0].normal) < 0.0)) ? 1 : (-1));
			vector3d3 = box.polygons[1].normal + box.polygons[0].normal * num;
			Vector3d vector3d6 = vector3d3.Normalize();
			if (vector3d6.Dot(right) < 0.0)
			{
				vector3d3 = default(Vector3d);
				vector3d6 = vector3d3 - vector3d6;
			}
			// Corners are placed axis-aligned around c at half the given lengths, 0-3 at -z and
			// 4-7 at +z. Only positions change, so centers, normals and frame keep their old
			// values until Compute3DInfo runs.
			xlen /= 2.0;
			ylen /= 2.0;
			zlen /= 2.0;
			box.points3[0].pos = c + new Vector3d(xlen, 0.0 - ylen, 0.0 - zlen);
			box.points3[1].pos = c + new Vector3d(xlen, ylen, 0.0 - zlen);
			box.points3[2].pos = c + new Vector3d(0.0 - xlen, ylen, 0.0 - zlen);
			box.points3[3].pos = c + new Vector3d(0.0 - xlen, 0.0 - ylen, 0.0 - zlen);
			box.points3[4].pos = c + new Vector3d(xlen, 0.0 - ylen, zlen);
			box.points3[5].pos = c + new Vector3d(xlen, ylen, zlen);
			box.points3[6].pos = c + new Vector3d(0.0 - xlen, ylen, zlen);
			box.points3[7].pos = c + new Vector3d(0.0 - xlen, 0.0 - ylen, zlen);
		}

		public static PolyProxy CreateCuboid(Vector3d center, Vector3d scale)
		{
			// scale is a half-extent: corners sit at center ± scale, with the bottom loop at -z
			// and the top loop at +z.
			Vector3d vector3d = scale;
			Point3[] pts = new Point3[4]
			{
				new Point3(new Vector3d(center - vector3d)),
				new Point3(new Vector3d(center + new Vector3d(0.0 - vector3d.x, vector3d.y, 0.0 - vector3d.z))),
				new Point3(new Vector3d(center + new Vector3d(vector3d.x, vector3d.y, 0.0 - vector3d.z))),
				new Point3(new Vector3d(center + new Vector3d(vector3d.x, 0.0 - vector3d.y, 0.0 - vector3d.z)))
			};
			Point3[] pts2 = new Point3[4]
			{
				new Point3(new Vector3d(center + new Vector3d(0.0 - vector3d.x, 0.0 - vector3d.y, vector3d.z))),
				new Point3(new Vector3d(center + new Vector3d(0.0 - vector3d.x, vector3d.y, vector3d.z))),
				new Point3(new Vector3d(center + new Vector3d(vector3d.x, vector3d.y, vector3d.z))),
				new Point3(new Vector3d(center + new Vector3d(vector3d.x, 0.0 - vector3d.y, vector3d.z)))
			};
			Polygon bot = new Polygon(pts);
			Polygon top = new Polygon(pts2);
			PolyProxy polyProxy = new PolyProxy(bot, top);
			polyProxy.MakeBox();
			return polyProxy;
		}

		public static PolyProxy CreateCylinder(int nslices)
		{
			// Polygon.CreateCircle supplies the two nslices-point loops; the result has nslices +
			// 2 faces, so Compute3DInfo's box branch applies only when nslices is 4.
			Polygon bot = Polygon.CreateCircle(nslices, -1.0);
			Polygon top = Polygon.CreateCircle(nslices, 1.0);
			return new PolyProxy(bot, top);
		}

		public List<PolyProxy> Split(Vector3d dir)
		{
			List<Polygon> list = new List<Polygon>();
			foreach (Polygon polygon in polygons)
			{
				// Keeps faces whose normals give |cos| > 0.5 with dir, about 60 degrees or less,
				// and throws unless exactly two qualify. A copy of the first is moved to the
				// midpoint of their centers and becomes the shared face of both halves.
				double num = Math.Abs(polygon.normal.Dot(dir));
				if (num > 0.5)
				{
					list.Add(polygon);
				}
			}
			if (list.Count != 2)
			{
				throw new Exception();
			}
			Polygon polygon2 = list[0];
			Polygon polygon3 = list[1];
			Vector3d right = (polygon2.center.pos + polygon3.center.pos) / 2.0;
			Vector3d vector3d = right - polygon2.center.pos;
			Polygon polygon4 = polygon2.Clone() as Polygon;
			for (int i = 0; i < polygon4.points3.Count; i++)
			{
				polygon4.points3[i].pos += vector3d;
			}
			// The same middle polygon joins both proxies, and its hostproxy ends as the second
			// half.
			PolyProxy polyProxy = new PolyProxy(polygon2, polygon4);
			PolyProxy polyProxy2 = new PolyProxy(polygon4, polygon3);
			polyProxy.MakeBox();
			polyProxy2.MakeBox();
			return new List<PolyProxy> { polyProxy, polyProxy2 };
		}

		public Vector3d GetLongestDirection()
		{
			// Ties: x wins only when strictly largest, y when above z and at least x, otherwise z;
			// scale (2,2,1) gives y and (2,1,2) gives z.
			if (scale.x > scale.y && scale.x > scale.z)
			{
				return new Vector3d(1.0, 0.0, 0.0);
			}
			if (scale.y > scale.z && scale.y >= scale.x)
			{
				return new Vector3d(0.0, 1.0, 0.0);
			}
			return new Vector3d(0.0, 0.0, 1.0);
		}

		public int CompareTo(PolyProxy other)
		{
			// Sorts by depth descending: depth 5 against 3 gives Sign(3 - 5) = -1, so the deeper
			// proxy comes first.
			return Math.Sign(other.depth - depth);
		}
	}
}
