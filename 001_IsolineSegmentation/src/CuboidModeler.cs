using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using Tao.OpenGl;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace IsolineSegmentation
{
    public class CuboidModeler
    {
        public enum SuggestionMode
        {
            sketch2model = 0,
            cuboids2model = 1,
            none = 2
        }

        //fields
        private MeshView parentview = null;
        private List<PolyProxy> allCuboids = new List<PolyProxy>();
        private List<PolyProxy> allCuboids2Render = new List<PolyProxy>();
        private GroundGrid grid = null;
        private Polygon selectedface = null;//where a new cuboid will attach
        private Polygon currCuboidFace = null;//the rectangle one is modeling
        private Polygon referenceFace = null;//used when extrusion
        private PolyProxy currCuboid = null;//the one currenting extruding
        private Vector3d rectpoint1 = new Vector3d();//2d scland coordinate + placeholder for depth
        private Vector3d rectpoint2 = new Vector3d();//2d screeen coordinate+ placeholder for depth
        private Vector3d userpoint = new Vector3d();//2d screen coordinate unprojected onto 3d, used to set cuboid's depth

        //suggestion fields
        public SuggestionMode suggestmode = SuggestionMode.none;//if in suggestion mode, either cuboids2model or sketch2model
        private List<List<PolyProxy>> suggestions = new List<List<PolyProxy>>();
        //cached random color
        public static Color[] colorMall = null;

        #region constructor and destructor
        /// <summary>
        /// Initialize new CuboidModeler instance
        /// </summary>
        /// <param name="view">The user controllable View of the modeler</param>
        public CuboidModeler(MeshView view)
        {
            this.parentview = view;
            CreateGrid();
            this.InitialRandomColors(53);
        }

        ~CuboidModeler()
        {
        }
        #endregion

        #region query for modeling info
        private void CreateGrid()
        {
            grid = new GroundGrid(8, 8, 30, 30);
        }

        /// <summary>
        /// Should be called every time a cuboid changed, not during a cuboid translating
        /// </summary>
        private void UpdateGrid()
        {
            // With no cuboids, the grid keeps its current level.
            if (allCuboids.Count == 0)
                return;

            //for now just use the lowest point on layer to form a grid
            double height = 1e6;
            foreach (var cuboid in allCuboids)
            {
                foreach (var p in cuboid.points3)
                {
                    if (height > p.pos.y)
                        height = p.pos.y;
                }
            }

            this.grid.Move2Level(height);//do not forget to move to new level
            // After the grid plane moves, its homography must be rebuilt, or mouse projections
            // would land on the old level.
            this.parentview.FindFaceHomoMatrix(grid);
        }

        private void InitialRandomColors(int K)
        {
            Random r = new Random();
            colorMall = new Color[K];
            for (int i = 0; i < K; i++)
                colorMall[i] = Color.FromArgb(r.Next(0, 255), r.Next(0, 255), r.Next(0, 255));
            // The first seven entries are overwritten with fixed colors, so K must be at least 7.
            // r.Next(0,255) excludes 255, so each random channel is at most 254.
            colorMall[3] = Color.FromArgb(197, 27, 125);
            colorMall[0] = Color.FromArgb(233, 163, 201);
            colorMall[4] = Color.FromArgb(241, 60, 45);
            colorMall[6] = Color.FromArgb(253, 224, 239);
            colorMall[2] = Color.FromArgb(230, 245, 208);
            colorMall[1] = Color.FromArgb(161, 215, 106);
            colorMall[5] = Color.FromArgb(80, 127, 218);
           
        }

        /// <summary>
        /// Get all quads including all cuboids and ground grid
        /// </summary>
        /// <returns>A list of quad in the current model</returns>
        public List<Polygon> GetAllQuads()
        {
            List<Polygon> allquads = new List<Polygon>();
            foreach (var cuboid in allCuboids)
            {
                allquads.AddRange(cuboid.polygons);
            }
            if (grid != null)
            {
                allquads.Add(grid);
            }
            return allquads;
        }

        public Polygon GetSelectedQuad()
        {
            if (selectedface != null)
                return selectedface;
            return grid;
        }
        #endregion

        #region modeling operations
        public void AnchorRectPoint1(Vector2d mousepos, Matrix4d T)
        {
            // With nothing selected, rectangles are drawn on the ground grid.
            Polygon anchorplg = this.selectedface == null?this.grid:this.selectedface;
            if (anchorplg == null || this.parentview == null)
                return;
            
            this.rectpoint1 = ProjectScreenPoint2Face(mousepos, anchorplg);
        }

        public void AnchorRectPoint2(Vector2d mousepos, Matrix4d T)
        {
            Polygon anchorplg = this.selectedface == null?this.grid:this.selectedface;
            if (anchorplg == null || this.parentview == null)
                return;

            this.rectpoint2 = ProjectScreenPoint2Face(mousepos, anchorplg);
            // The rectangle is rebuilt on every second-point update, so it follows the mouse.
            CreateCurrCuboidFace();
        }

        /// <summary>
        /// Must be called to create a coross like face for later extrusion
        /// </summary>
        public void CreateReferenceFace()
        {
            Point3[] longplg = null;
            if (currCuboidFace != null)//create based on the current cuboid face
            {
                //find the edge direction and normal
                Vector3d e1p1 = currCuboidFace.points3[1].pos;
                Vector3d e1p2 = currCuboidFace.points3[2].pos;
                Vector3d e1dir = (e1p2 - e1p1).Normalize();
                Vector3d e1center = (e1p1 + e1p2) / 2;
                // This builds a 1 by 1 square centred on the edge midpoint, spanning the edge
                // direction and the face normal. It stands across the rectangle, so the mouse can
                // be projected onto it to read a depth along the normal.
                Vector3d v1 = e1center + 0.5 * e1dir;
                Vector3d v2 = e1center - 0.5 * e1dir;
                Vector3d face2normal = currCuboidFace.normal;
                // The corners are v1±0.5n and v2±0.5n, listed so they run around the square in
                // order. With a unit edge direction (1,0,0), normal (0,1,0) and midpoint at the
                // origin, they are (0.5,0.5,0), (0.5,-0.5,0), (-0.5,-0.5,0) and (-0.5,0.5,0).
                Vector3d v3 = v1 + 0.5 * face2normal;
                Vector3d v4 = v1 - 0.5 * face2normal;
                Vector3d v5 = v2 - 0.5 * face2normal;
                Vector3d v6 = v2 + 0.5 * face2normal;
                longplg = new Point3[4] ;
                longplg[0] = new Point3(v3);
                longplg[1] = new Point3(v4);
                longplg[2] = new Point3(v5);
                longplg[3] = new Point3(v6);
            }
            else if (selectedface != null)
            {
                //find the edge direction and normal
                Vector3d e1p1 = selectedface.points3[1].pos;
                Vector3d e1p2 = selectedface.points3[2].pos;
                Vector3d e1dir = (e1p2 - e1p1).Normalize();
                // Unlike the branch above, this square is centred on the selected face's centre
                // rather than on an edge midpoint, so face and box drags pivot through the middle
                // of the face.
                Vector3d e1center = selectedface.center.pos;
                Vector3d v1 = e1center + 0.5 * e1dir;
                Vector3d v2 = e1center - 0.5 * e1dir;
                Vector3d face2normal = selectedface.normal;
                Vector3d v3 = v1 + 0.5 * face2normal;
                Vector3d v4 = v1 - 0.5 * face2normal;
                Vector3d v5 = v2 - 0.5 * face2normal;
                Vector3d v6 = v2 + 0.5 * face2normal;
                longplg = new Point3[4];
                longplg[0] = new Point3(v3);
                longplg[1] = new Point3(v4);
                longplg[2] = new Point3(v5);
                longplg[3] = new Point3(v6);
            }
            if (longplg != null)
            {
                referenceFace = new Polygon();
                referenceFace.points3.AddRange(longplg);
                referenceFace.Compute();
                // The new face needs its own screen-to-plane homography before
                // ProjectScreenPoint2Face can use it.
                this.parentview.FindFaceHomoMatrix(referenceFace);
            }
        }
        
        /// <summary>
        /// Create new cuboid and attach to selected face or under current rectangle if no face is selected
        /// </summary>
        /// <param name="mousepos"></param>
        public void ExtrudeCuboid(Vector2d mousepos)
        {
            if(this.referenceFace == null ||this.currCuboidFace == null)
                return;
            Vector3d p = ProjectScreenPoint2Face(mousepos, this.referenceFace);
            Vector3d normal = this.currCuboidFace.normal;
            Vector3d pivot = this.currCuboidFace.points3[1].pos;
            // Only the component of the mouse offset along the face normal is kept, so the box
            // grows straight out of the rectangle however far the mouse strays sideways. With
            // normal (0,1,0), pivot (1,0,1) and p (3,2,5), n is (0,2,0), a height of 2. A point
            // behind the face gives a negative n, which extrudes the other way.
            Vector3d n = ((p - pivot).Dot(normal)) * normal;
            this.userpoint = p;
            Point3[] cuboidpoints = new Point3[4];
            int counter = 0;
            foreach (var point in this.currCuboidFace.points3)
            {
                cuboidpoints[counter++] = new Point3(point.pos + n);
            }
            Polygon plg = new Polygon(cuboidpoints);
            this.currCuboid = new PolyProxy(this.currCuboidFace, plg);
            // attachingFace stays null when drawing on the grid. The reflection suggestions check
            // for that.
            this.currCuboid.attachingFace = this.selectedface;//probably null
        }
        
        /// <summary>
        /// Must be called after one new cuboid created
        /// </summary>
        public void AddCuboid()
        {
            // The Contains check stops a repeated call from adding the same cuboid twice.
            if (this.currCuboid != null && !this.allCuboids.Contains(this.currCuboid))
            {
                allCuboids.Add(this.currCuboid);
                // The rectangle and selection are cleared so the next rectangle starts fresh on
                // the grid.
                this.currCuboidFace = null;
                // The render list becomes the same list object as allCuboids, not a copy. This
                // also ends any suggestion preview.
                this.allCuboids2Render = allCuboids;
                this.selectedface = null;
                // A new box can lower the lowest point, so the ground level is recomputed.
                this.UpdateGrid();
            }
        }

        /// <summary>
        /// Set the currently selected polygon
        /// </summary>
        /// <param name="plg">The selected polygon member reference</param>
        public void SetSelectedFace(Polygon plg)
        {
            this.selectedface = plg;
        }

        /// <summary>
        /// Translate the face along the normal direction of its host cuboid, must be called along with FaceTranslateUpdate
        /// to finalize the changes
        /// </summary>
        /// <param name="mousepos"></param>
        public void TranslateCuboidFace(Vector2d mousepos)
        {
            if (this.referenceFace == null ||this.selectedface == null)
                return;
            Vector3d p = ProjectScreenPoint2Face(mousepos, this.referenceFace);
            // The pivot and every point start from oldpos, the positions at the start of the drag.
            // Each mouse move therefore sets an absolute offset instead of adding to the last one,
            // and repeated events do not accumulate.
            Vector3d pivot = this.selectedface.center.oldpos;
            Vector3d normal = this.selectedface.normal;
            Vector3d n = ((p - pivot).Dot(normal)) * normal;
            var points = this.selectedface.points3;
            for (int i = 0; i < points.Count; i++)
            {
                // Assigning oldpos + n, instead of adding n to pos, keeps the drag idempotent
                // until FaceTranslateUpdate commits the new positions.
                points[i].pos = points[i].oldpos + n;
            }
        }

        public void FaceTranslateUpdate()
        {
            if (this.selectedface == null)
                return;
            // Committing pos into oldpos makes the next drag start from here. Without it, the next
            // drag would snap the face back.
            for (int i = 0; i < selectedface.points3.Count; i++)
                selectedface.points3[i].UpdateOldPos();
            // Moving one face changes the box's other planes, so the host cuboid's derived data is
            // rebuilt.
            this.selectedface.hostproxy.Compute3DInfo();
        }

        /// <summary>
        /// Translate the cuboid along the normal direction of this face that the cuboid attached to, must be
        /// called along with CuboidTranslateUpdate to finalize changes
        /// </summary>
        /// <param name="mousepos"></param>
        public void TranslateCuboid(Vector2d mousepos)
        {
            if (this.referenceFace == null ||this.selectedface == null)
                return;
            Vector3d p = ProjectScreenPoint2Face(mousepos, this.referenceFace);
            Vector3d pivot = this.selectedface.center.oldpos;
            Vector3d normal = this.selectedface.normal;
            Vector3d n = ((p - pivot).Dot(normal)) * normal;
            // All points of the host cuboid move by the same offset, so the box keeps its shape
            // and slides along the selected face's normal.
            var points = this.selectedface.hostproxy.points3;
            for (int i = 0; i < points.Count; i++)
            {
                points[i].pos = points[i].oldpos + n;
            }
            // Derived data is refreshed on every move so the drawn planes follow the drag. The
            // grid is left alone until CuboidTranslateUpdate.
            this.selectedface.hostproxy.Compute3DInfo();
        }

        public void CuboidTranslateUpdate()
        {
            if (this.selectedface == null)
                return;
            var points = this.selectedface.hostproxy.points3;
            for (int i = 0; i < points.Count; i++)
                points[i].UpdateOldPos();
            // The grid is recomputed only once the drag ends, so the ground level does not jump
            // while the box moves.
            this.UpdateGrid();
        }
        #endregion

        #region sketch-based component retrieval
        /// <summary>
        /// Start retrieving component using sketch based info
        /// </summary>
        public void DoSketchRetrieval()
        {
            // This needs a selected face. Without one, nothing is retrieved.
            if (this.selectedface == null)
                return;
            //compute the aspect ratio
            Vector3d e1 = selectedface.points3[1].pos - selectedface.points3[0].pos;
            var a = e1.Length();
            var e2 = (selectedface.points3[2].pos - selectedface.points3[1].pos).Length();
            var aspectratio = e2 / a;
            //start retrieving based on current face
            FormSketch sketchform = new FormSketch();
            sketchform.SetSize(820, 668);
            if (sketchform.ShowDialog() == DialogResult.OK)
            {
                var topmatches = MeshView.topmatches;
                if (topmatches == null)
                    return;
                List<Image> images = new List<Image>();
                // One thumbnail is loaded for each top match, in match order, so thumbnail i
                // corresponds to topmatches[i].
                for (int i = 0; i < topmatches.Length; i++)
                {
                    string filename = MeshView.index2imgfilelookupmap[topmatches[i]];
                    Bitmap m = new Bitmap(filename);
                    images.Add(m);
                }
                //show the suggestion
                Program.GetFormMain().MakeThumnails(images);
            }

        }
        #endregion

        #region cuboids-based suggestion
        /// <summary>
        /// 1 Default: retrieve the exact one
        /// 2 Symmetrical one w.r.t. the same plane 
        /// 3 Symmetrical 180 degree rotation aournd the currently selected face 
        /// 4 Symmetrical mirror translation
        /// 5 Rotational symmetry, insert several copies equally spaced around the current face 
        /// </summary>
        /// <param name="index">The index is zero based</param>
        /// <returns>If successfully found suggestion for this model</returns>
        public bool MakeSuggestion(int index)
        {
            bool retr = false;
            // Indices 0 to 4 map to the suggestion kinds. Any other value leaves retr false.
            switch (index)
            {
                case 0:
                    retr = MakeDefault();
                    break;
                case 1:
                    retr = MakeReflectional();
                    break;
                case 2:
                    retr = MakeReflectional2();
                    break;
                case 3:
                    retr = MakeReflectional3();
                    break;
                case 4:
                    retr = MakeRotational();
                    break;
            }
            return retr;
        }

        /// <summary>
        /// Clear cuboids and reconstruct using the given index, only index for "suggestions"
        /// </summary>
        /// <param name="index"></param>
        public void SetSuggestion(int index)
        {
            // In sketch2model mode, the index chooses a retrieved component instead of a stored
            // suggestion.
            switch (suggestmode)
            {
                case SuggestionMode.cuboids2model:
                    if (index >= 0 && index < suggestions.Count)
                    {
                        // Both fields now refer to the suggestion list itself. Later AddCuboid
                        // calls append to that stored suggestion.
                        this.allCuboids2Render = this.allCuboids = suggestions[index];
                    }
                    break;
                case SuggestionMode.sketch2model:
                    LoadComponent(index);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Load a component into currently selected cuboid, externally make sure that
        /// selectedface is valid, give index counting from 0
        /// </summary>
        /// <param name="index">The index of the retrieved match to load</param>
        public void LoadComponent(int index)
        {

            //place it according to the current selected cuboid
            if (MeshView.index2imgfilelookupmap == null || MeshView.topmatches == null || index < 0 || index >= MeshView.topmatches.Length
                || !MeshView.index2imgfilelookupmap.ContainsKey(MeshView.topmatches[index]))
                return;
            //calculate its obj file path
            string filename = MeshView.index2imgfilelookupmap[MeshView.topmatches[index]];
            // The image file name is expected in the form stem_N.ext. For "chair_2.png", dimstr is
            // "2" and the mesh is read from "chair.obj". int.Parse throws if the part after the
            // last '_' is not an integer.
            int p = filename.LastIndexOf('_');
            int dot = filename.LastIndexOf('.');
            string dimstr = filename.Substring(p + 1, dot - p - 1);
            filename = filename.Substring(0, p) + ".obj";
            //load the obj file
            int d = int.Parse(dimstr);//determine which dimension is the detail
            StreamReader sr = new StreamReader(filename);
            Mesh mesh = new Mesh(sr);
            sr.Close();
            //update the selected proxy
            PolyProxy cuboid = this.selectedface.hostproxy;
            // The mesh is attached only when a host box exists.
            if (cuboid == null)
                return;
            cuboid.mesh = mesh;

            //put the component into right position
            FitComponent2Box(mesh, cuboid, d);
        }

        /// <summary>
        /// Translate to the given box center and scale to fit the given box
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="box"></param>
        public void FitComponent2Box(Mesh mesh, PolyProxy box, int rindex)
        {
            //first fit its size to box's size
            Vector3d minc = mesh.MinCoord();
            Vector3d maxc = mesh.MaxCoord();
            Vector3d modelcenter = (minc + maxc) / 2;
            // Points [6] and [0] of the box are taken as its min and max corners.
            Vector3d boxminc = box.points3[6].pos;
            Vector3d boxmaxc = box.points3[0].pos;
            Vector3d boxcenter = box.center.pos;

            //adaptive fit according to the connecting face normal and the knowledge given by rindex
            Vector3d attachingnormal = selectedface.normal;
            // The default axis is z. rindex 1 switches it to y and rindex 2 to x.
            Vector3d coord7 = new Vector3d(0, 0, 1);
            if (rindex == 1)
                coord7 = new Vector3d(0, 1, 0);
            if (rindex == 2)
                coord7 = new Vector3d(1, 0, 0);

            Matrix4d R = Matrix4d.IdentityMatrix();
            double t = Math.Abs(attachingnormal.Dot(coord7));
            // The mesh is rotated only when the chosen axis is far from parallel to the attaching
            // normal (|cos| < 0.3, about 72.5° or more). The rotation turns about their cross
            // product by acos(t). At t = 0 that is a 90° turn.
            if (t < 0.3)    //if face normal is not very parallel to its coordinate
            {
                Vector3d v = coord7.Cross(attachingnormal).Normalize();
                double theta = Math.Acos(t);
                R = Matrix4d.RotationMatrix(v, theta);
            }
            //adjust the rotation
            Vector3d bbsize = maxc - minc;
            Vector3d boxsize = boxmaxc - boxminc;
            // The extent vector is rotated too, so the scale compares box and mesh sizes in the
            // same orientation. A rotated component can come out negative, which the Abs below
            // absorbs.
            bbsize = (R * (new Vector4d(bbsize, 1))).XYZ();
            // Each axis is scaled independently, so the component is stretched to the box rather
            // than keeping its proportions. Box x 2 against mesh x 4 gives a scale of 0.5 on x.
            Vector3d scale = new Vector3d(Math.Abs(boxsize.x / bbsize.x), Math.Abs(boxsize.y / bbsize.y), Math.Abs(boxsize.z / bbsize.z));
            //now translate the mesh box to the cuboid box 
            Matrix4d toOrigin = Matrix4d.TranslationMatrix(new Vector3d() - modelcenter);
            Matrix4d translationE = Matrix4d.TranslationMatrix(boxcenter);
            Matrix4d scalerT = Matrix4d.ScalingMatrix(scale.x, scale.y, scale.z);
            // Matrices apply right to left: move the mesh centre to the origin, rotate, scale,
            // then move it to the box centre.
            mesh.Transform(translationE * scalerT * R * toOrigin);
        }

        /// <summary>
        /// Clear all generatated suggestions so far
        /// </summary>
        public void ClearAllSuggestions()
        {
            this.suggestions.Clear();
        }

        /// <summary>
        /// Construct suggestion based on the orignal model
        /// </summary>
        /// <returns></returns>
        private bool MakeDefault()
        {
            List<PolyProxy> newsugg = new List<PolyProxy>();
            // The suggestion is a new list holding the same PolyProxy objects, so editing a cuboid
            // here also edits it in the model.
            newsugg.AddRange(allCuboids);
            this.allCuboids2Render = newsugg;
            suggestions.Add(newsugg);
            return true;
        }

        private bool MakeReflectional()
        {
            // The selected face's host box is used. When nothing is selected, the cuboid being
            // extruded is used instead. A box drawn on the grid has no attachingFace and yields no
            // suggestion.
            PolyProxy cuboid = this.selectedface == null? this.currCuboid : this.selectedface.hostproxy;
            if (cuboid == null || cuboid.attachingFace == null)
                return false;
            Polygon attachingface = cuboid.attachingFace;
            // The mirror plane passes through the centre of the cuboid the attaching face belongs
            // to, with the attaching face's normal.
            Vector3d planecenter = attachingface.hostproxy.center.pos;
            Vector3d normal = attachingface.normal;
            //reflect and create a new proxy
            PolyProxy other = this.MakeReflectional(cuboid, planecenter, normal);
            //create new suggestion
            List<PolyProxy> newsugg = new List<PolyProxy>();
            newsugg.AddRange(allCuboids);
            newsugg.Add(other);
            this.allCuboids2Render = newsugg;
            suggestions.Add(newsugg);
            return true;
        }

        /// <summary>
        /// This suggestion may ask for inserting a new one on the opposite side w.r.t. the host cuboid
        /// </summary>
        /// <returns></returns>
        private bool MakeReflectional2()
        {
            PolyProxy cuboid = this.selectedface == null ? this.currCuboid : this.selectedface.hostproxy;
            if (cuboid == null || cuboid.attachingFace == null)
                return false;
            Polygon facing = cuboid.attachingFace;
            var c = facing.center.pos;
            //first determine a reference axis by taking the difference between two connecting points
            Vector3d frameU = (facing.points3[1].pos - facing.points3[0].pos).Normalize();
            //try determine the placing options to ensure all points reside in the one side
            var differ = cuboid.points3[0].pos - c;
            // Every cuboid point must lie on the same side of the plane through c with normal
            // frameU. A point exactly on the plane has sign 0, so the product is 0 and it is
            // allowed. Only a strict crossing rejects the suggestion.
            var refsign = Math.Sign(differ.Dot(frameU));
            bool ifNewAllowed = true;
            foreach (var p in cuboid.points3)
            {
                var placingsign = Math.Sign((p.pos - c).Dot(frameU));
                // Taking the sign from point 0 assumes point 0 is off the plane. If it lies on the
                // plane, refsign is 0 and every product is 0, so the check always passes.
                if (refsign * placingsign < 0)
                {
                    ifNewAllowed = false;
                    break;
                }
            }
            if (!ifNewAllowed)
                return false;
            //reflect and create a new proxy
            PolyProxy other = this.MakeReflectional(cuboid, c, frameU);
            //create new suggestion
            List<PolyProxy> newsugg = new List<PolyProxy>();
            newsugg.AddRange(allCuboids);
            newsugg.Add(other);
            this.allCuboids2Render = newsugg;
            suggestions.Add(newsugg);
            return true;
        }

        /// <summary>
        /// This suggestion asks for inserting a new one on the same level
        /// </summary>
        /// <returns></returns>
        private bool MakeReflectional3()
        {
            PolyProxy cuboid = this.selectedface == null ?this.currCuboid : this.selectedface.hostproxy;
            if (cuboid == null || cuboid.attachingFace == null)
                return false;
            Polygon facing = cuboid.attachingFace;
            var c = facing.center.pos;
            // Using the edge [1]→[2] instead of [0]→[1] mirrors across the other in-plane axis of
            // the attaching face.
            var frameU = (facing.points3[2].pos - facing.points3[1].pos).Normalize();
            //try determine the placing options to ensure all points reside in the one side
            var differ = cuboid.points3[0].pos - c;
            var refsign = Math.Sign(differ.Dot(frameU));
            bool ifNewAllowed = true;
            foreach (var p in cuboid.points3)
            {
                var placingsign = Math.Sign((p.pos - c).Dot(frameU));
                if (refsign * placingsign < 0)
                {
                    ifNewAllowed = false;
                    break;
                }
            }
            if (!ifNewAllowed)
                return false;
            //reflect and create a new proxy
            PolyProxy other = this.MakeReflectional(cuboid, c, frameU);
            //create new suggestion
            List<PolyProxy> newsugg = new List<PolyProxy>();
            newsugg.AddRange(allCuboids);
            newsugg.Add(other);
            this.allCuboids2Render = newsugg;
            suggestions.Add(newsugg);
            return true;
        }

        private bool MakeRotational()
        {
            return false;
        }

        /// <summary>
        /// Mirror symmetric translate
        /// </summary>
        /// <param name="cuboid"></param>
        /// <param name="planecenter"></param>
        /// <param name="planenormal"></param>
        /// <returns></returns>
        private PolyProxy MakeReflectional(PolyProxy cuboid, Vector3d planecenter, Vector3d planenormal)
        {
            Vector3d cuboidBornCenter = cuboid.center.pos;
            // Only the centre is mirrored. The clone is translated so that its centre lands on the
            // mirror point, and its vertex order is not reflected.
            Vector3d newcuboidcenter = HelperFunction.GetMirrorSymmetryPoint(cuboidBornCenter, planenormal, planecenter);
            Vector3d translatev = newcuboidcenter - cuboidBornCenter;
            PolyProxy other = cuboid.Clone() as PolyProxy;
            foreach (var point in other.points3)
            {
                point.pos += translatev;
                // oldpos is synced as well, so a later drag of the copy starts from its new place.
                point.UpdateOldPos();
            }
            // Compute3DInfo rebuilds the clone's polygons and planes from the moved points.
            other.Compute3DInfo();//don't forget to this to update the underlying planes
            return other;
        }
        #endregion

        #region rendering operations
        /// <summary>
        /// Plane coord starts from top left clock wise and ends on top right
        /// </summary>
        private void CreateCurrCuboidFace()
        {
            Polygon anchorplg = this.selectedface == null ? this.grid : this.selectedface;
            Vector3d localp1 = anchorplg.localframe.GetPointLocalCoord(this.rectpoint1);
            Vector3d localp2 = anchorplg.localframe.GetPointLocalCoord(this.rectpoint2);

            // The two drag points are opposite corners in the anchor's local plane, and the other
            // two corners swap their coordinates. Local (0,0) and (2,3) give (0,3) and (2,0), with
            // z at 0 so they stay on the plane.
            Vector3d localp3 = new Vector3d(localp1.x, localp2.y, 0);
            Vector3d localp4 = new Vector3d(localp2.x, localp1.y, 0);
            Vector3d p3 = anchorplg.localframe.GetPointSpaceCoord(localp3);
            Vector3d p4 = anchorplg.localframe.GetPointSpaceCoord(localp4);
            
            // The order p1, p3, p2, p4 walks around the rectangle, so consecutive points share an
            // edge. Points [1] and [2] then form an edge, which CreateReferenceFace relies on.
            Point3[] verts = new Point3[4] { new Point3(this.rectpoint1),new Point3(p3),new Point3(this.rectpoint2),new Point3(p4) };
            this.currCuboidFace = new Polygon(verts);
            this.currCuboidFace.Compute();
        }

        private Vector3d ProjectScreenPoint2Face(Vector2d mousepos, Polygon face)
        {
            // The homography is built only on first use. After a face moves, its H stays as it was
            // until FindFaceHomoMatrix is called again, as UpdateGrid does for the grid.
            if (face.H == null)
            {
                this.parentview.FindFaceHomoMatrix(face);
            }
            Matrix3d H = face.H;
            // The homography maps a homogeneous screen point (x,y,1) into the face's local plane.
            // Dividing by the third component gives plane coordinates, and z is forced to 0 so the
            // point lies exactly on the face.
            Vector3d uv = H * (new Vector3d(mousepos, 1));
            uv.HomogenousNormalize();
            uv.z = 0;
            // This maps local coordinates back to world space with the frame's inverse rotation
            // plus its origin.
            return face.localframe.R_inv * uv + face.localframe.o;
        }

        public void Display()
        {
            //Models
            this.HighLightElements();
        }

        /// <summary>
        /// Draw a grid on the ground
        /// </summary>
        private void DrawGrid()
        {
            if (this.grid == null)
                return;
            Point3 v1 = this.grid.points3[0];
            Point3 v2 = this.grid.points3[1];
            Point3 v3 = this.grid.points3[2];
            Point3 v4 = this.grid.points3[3];
            //calculate direction
            double rowdelt = 1.0 / grid.rows;
            double coldelt = 1.0 / grid.cols;
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i <= grid.rows; i++)
            {
                // Lines alternate between dark and light grey so the cells are easier to count.
                if (i % 2 == 0)
                    Gl.glColor3ub(128, 128, 128);
                else
                    Gl.glColor3ub(196, 196, 196);
                // percent runs from 0 to 1 in steps of 1/rows. At 0 the line runs from v2 to v3,
                // and at 1 from v1 to v4.
                double percent = rowdelt * i;
                //1-2
                Vector3d a = v1.pos * percent + (1 - percent) * v2.pos;
                //4-3
                Vector3d b = v4.pos * percent + (1 - percent) * v3.pos;
                Gl.glVertex3d(a.x, a.y, a.z);
                Gl.glVertex3d(b.x, b.y, b.z);
            }
            for (int i = 0; i <= grid.cols; i++)
            {
                if (i % 2 == 0)
                    Gl.glColor3ub(128, 128, 128);
                else
                    Gl.glColor3ub(196, 196, 196);
                double percent = coldelt * i;
                Vector3d a = v1.pos * percent + (1 - percent) * v4.pos;
                Vector3d b = v2.pos * percent + (1 - percent) * v3.pos;
                Gl.glVertex3d(a.x, a.y, a.z);
                Gl.glVertex3d(b.x, b.y, b.z);
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_LIGHTING);
        }
        
        /// <summary>
        /// Highlight the selected cuboid and face
        /// </summary>
        private void HighLightElements()
        {
            //1 rectangle, ne on the grid and not related to selectedface
            this.DrawPolygon3D(currCuboidFace, Color.Orange, true);

            //2 current cuboid, one on top of the grid or on selected face
            this.DrawAllCuboids();
            // Contains(null) is false, so this also runs with no cuboid. DrawCuboid3D returns
            // early on null.
            if (!allCuboids2Render.Contains(currCuboid))//if not in collection
                this.DrawCuboid3D(currCuboid, Color.Orange, 1);//extruding cuboid

            //3 face, selected face in another color to indicate editing
            if (selectedface != null)
                this.DrawPolygon3D(selectedface, Color.Yellow, true);
        }
        
        /// <summary>
        /// Draw all polygons either by backface or wireframe in 3D space
        /// </summary>
        /// <param name="outlineonly">Whether or not only outline</param>
        private void DrawPolygon3D(Polygon plg, Color c, bool outlineonly)
        {
            if (plg == null)
                return;
            Gl.glDisable(Gl.GL_LIGHTING);
            if (!outlineonly)
            {
                Gl.glEnable(Gl.GL_BLEND);
                //draw transparent surface
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                // Alpha 60 of 255 gives a light tint while the outline stays opaque.
                Color bl = Color.FromArgb(60, c);
                Gl.glColor4ub(bl.R, bl.G, bl.B, bl.A);
                Gl.glBegin(Gl.GL_POLYGON);
                foreach (var v in plg.points3)
                    Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
                Gl.glEnd();
                Gl.glDisable(Gl.GL_BLEND);
            }

            var verts = plg.points3;
            int vcount = verts.Count;
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor3ub(c.R, c.G, c.B);
            for (int i = 0; i < vcount; i++)
            {
                Vector3d p1 = verts[i].pos;
                // The modulo links the last vertex back to the first, closing the outline.
                Vector3d p2 = verts[(i + 1) % vcount].pos;
                Gl.glVertex3d(p1.x, p1.y, p1.z);
                Gl.glVertex3d(p2.x, p2.y, p2.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        private void DrawAllCuboids() 
        {

            //1 Draw cuboid's wire frame
            Color c = Color.CornflowerBlue;
            foreach (var cuboid in this.allCuboids2Render)
            {
                DrawCuboid3D(cuboid, c, 1);
            }

            //2 Draw its mesh if any (probably transparent or by wireframe)
            foreach (var cuboid in this.allCuboids2Render)
            {
                if (cuboid.mesh != null)
                { 
                    DrawTransparent(cuboid.mesh);
                }
            }
        }

        /// <summary>
        /// Draw one cuboid as a 3D box
        /// </summary>
        /// <param name="c">the cuboid</param>
        private void DrawCuboid3D(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
                return;
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            foreach (var plg in cuboid.polygons)
            {
                for (int i = 0; i < plg.points3.Count; i++)
                {
                    Point3 p1 = plg.points3[i];
                    Point3 p2 = plg.points3[(i + 1) % plg.points3.Count];
                    Gl.glVertex3d(p1.pos.x, p1.pos.y, p1.pos.z);
                    Gl.glVertex3d(p2.pos.x, p2.pos.y, p2.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            //draw its solid part tranparccy
            Color bl = Color.FromArgb(50, c);
            Gl.glColor4ub(bl.R, bl.G, bl.B, bl.A);
            // Faces are drawn in reverse order with culling off, so both sides of the translucent
            // box show.
            for (int i = cuboid.polygons.Count - 1; i >= 0; i--) //then reverse draw since the facing z is reversed all the time
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon plg = cuboid.polygons[i];
                foreach (var p in plg.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                }
                Gl.glEnd();
            }
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draw the user clicked point
        /// </summary>
        private void DrawUserPoint()
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glPointSize(25);
            Gl.glColor3ub(0, 255, 0);
            Gl.glBegin(Gl.GL_POINTS);
            Gl.glVertex3d(this.userpoint.x, this.userpoint.y, this.userpoint.z);
            Gl.glEnd();
            Gl.glPointSize(1);
            Gl.glEnable(Gl.GL_LIGHTING);
        }
        #endregion

        #region render mesh
        private unsafe void DrawWireframe(Mesh mesh)
        {
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(2.0f);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Color lc = Color.DarkGray;
            Gl.glColor3ub(lc.R, lc.G, lc.B);
            // fixed pins the arrays for the whole draw, because glDrawElements reads from these
            // pointers while it runs.
            fixed (double* tmp = mesh.VertexPos)
            {
                fixed (int* tmp2 = mesh.FaceIndex)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)tmp);
                    // Three indices per triangle. FaceIndex must hold at least FaceCount*3
                    // entries.
                    Gl.glDrawElements(Gl.GL_TRIANGLES, mesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)tmp2);
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnable(Gl.GL_CULL_FACE);
        }

        private unsafe void DrawSmoothShaded(Mesh mesh)
        {
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            Mesh mymesh = mesh;
            Color mc = Color.Chartreuse;
            Gl.glColor3ub(mc.R, mc.G, mc.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);

            fixed (double* tmp = mymesh.VertexPos)
            {
                fixed (double* tmpnm = mymesh.VertexNormal)
                {
                    fixed (int* tmp2 = mymesh.FaceIndex)
                    {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)tmp);
                        Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)tmpnm);
                        Gl.glDrawElements(Gl.GL_TRIANGLES, mymesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)tmp2);
                    }
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Pretty fast
        /// </summary>
        private unsafe void DrawTransparent(Mesh mesh)
        {
            //prepare
            Mesh mymesh = mesh;
            Color mc = Color.Gold;
            byte ALPHA = 60;
            // Everything changed below is undone by the matching pops at the end, so callers see
            // their GL state unchanged.
            Gl.glPushClientAttrib(Gl.GL_CLIENT_VERTEX_ARRAY_BIT);
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
            //state 
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_CULL_FACE);
            // Depth testing is off in this pass, so the translucent mesh shows through boxes in
            // front of it.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            //render
            Gl.glColor4ub(mc.R, mc.G, mc.B, ALPHA);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            fixed (double* tmp = mymesh.VertexPos)
            {
                fixed (double* tmpnm = mymesh.VertexNormal)
                {
                    fixed (int* tmp2 = mymesh.FaceIndex)
                    {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)tmp);
                        Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)tmpnm);
                        Gl.glDrawElements(Gl.GL_TRIANGLES, mymesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)tmp2);
                    }
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            //finally return to standard render mode
            Gl.glEnable(Gl.GL_LIGHTING);
            // The second pass uses lit materials, and the EQUAL depth function only matters once
            // depth testing is on again.
            Gl.glDepthFunc(Gl.GL_EQUAL);
            {
                float[] LightDiffuse = { 1.0f, 1.0f, 1.0f, 1.0f }; /* White Diffuse Light. */
                float[] LightSpecular = { 1.0f, 1.0f, 1.0f, 1.0f }; /* White Specular Light. */
                Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, LightDiffuse);
                Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, LightSpecular);
                Gl.glEnable(Gl.GL_LIGHT0); /* Enable Light 0 */
                // Set Material properties to follow glColor values
                float[] whiteColor = new float[4] { 0.0f, 0.0f, 0.0f, 1.0f };
                float[] blackColor = new float[4] { 0.0f, 0.0f, 0.0f, 1.0f };
                float[] shine = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
                Gl.glColorMaterial(Gl.GL_FRONT, Gl.GL_DIFFUSE);
                Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_DIFFUSE, whiteColor);
                Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_AMBIENT, blackColor);
                Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_SPECULAR, shine);
                Gl.glMateriali(Gl.GL_FRONT, Gl.GL_SHININESS, 128); // Shininess value

                Gl.glColor4ub(mc.R, mc.G, mc.B, ALPHA);
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                fixed (double* tmp = mymesh.VertexPos)
                {
                    fixed (double* tmpnm = mymesh.VertexNormal)
                    {
                        fixed (int* tmp2 = mymesh.FaceIndex)
                        {
                            Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)tmp);
                            Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)tmpnm);
                            Gl.glDrawElements(Gl.GL_TRIANGLES, mymesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)tmp2);
                        }
                    }
                }

                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDisable(Gl.GL_COLOR_MATERIAL);
                Gl.glEnable(Gl.GL_DEPTH_TEST);

                Gl.glPopAttrib();
                Gl.glPopClientAttrib();
            }
        }
        #endregion
    }
}
