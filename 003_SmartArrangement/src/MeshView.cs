/*
 * An OpenGL view control that draws meshes and component graphs and routes mouse input according
 * to the current operation mode, such as trackball navigation, freehand sketch strokes, rectangle
 * selection or component picking. Each mouse handler first flips window y to a bottom-left origin
 * and works with state shared across handlers: the press position, the trackballs and the stroke
 * lists. A viewing drag is drawn as ball.GetMatrix() * currTransformation while the button is held
 * and is folded into currTransformation on release. The constructor builds the color table and
 * then the material table from it, so colors must exist before materials. Color tables round-trip
 * through a plain-text file, and component meshes are loaded per graph and recentred on the
 * origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Tao.OpenGl;
using System.Windows.Forms;
using MyGeometry;
using System.IO;

namespace SmartArrangement
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// The record whose mesh is shown; swapping it through the MeshRecord property also swaps
        /// the saved view transformation.
        /// </summary>
        private MeshRecord meshRecord = null;
        /// <summary>
        /// Selects which branch every mouse handler takes; the same button does different things in
        /// each mode.
        /// </summary>
        private EnumOperationMode currentMode = EnumOperationMode.Viewing;
        public ComponentGraph currgraph = null;
        
        [DllImport("opengl32", EntryPoint = "wglUseFontBitmaps")]
        public static extern bool wglUseFontBitmaps(IntPtr hDC, [MarshalAs(UnmanagedType.U4)] uint first, [MarshalAs(UnmanagedType.U4)] uint count, [MarshalAs(UnmanagedType.U4)] uint listBase);
        
        [DllImport("GDI32.DLL")]
        public static extern IntPtr SelectObject([In]IntPtr hDC, [In] IntPtr font);
        
        /// <summary>
        /// First of 128 consecutive display lists holding bitmap glyphs, filled by BuildFont; glyph
        /// for character code c sits in list fontBase + c.
        /// </summary>
        public uint fontBase = 0;
        
        private float pointSize = 4.0f;
        
        private Color pointColor = Color.Red;
        private Color lineColor = Color.Black;
        
        public int selectedFace = -1;
        public int gindex = 0;
        public int spaIndex = 0;
        public int paIndex = 0;
        public int votingIndex = 0;
        public int currVotingIndex = 0;
        /// <summary>
        /// Default capture area, 800 by 600 pixels from the origin.
        /// </summary>
        public System.Drawing.Rectangle screenCapRect = new System.Drawing.Rectangle(0, 0, 800, 600);
        public bool ShowSPA = false;
        public bool ShowPA = false;
        public bool ShowCuboidComponent = false;
        public bool ShowClusterColor = false;
        public bool ShowComponent = false;
        public bool showWireFrame = false;
        public bool ShowSolidMesh = false;
        public bool showOriginalComponents=false;
        public bool ShowComponentProxy = true;
        public bool fixselection = false;
        public bool proxyFitted = false;
        public ColorPalette colorpalette = null;

        // to facilitate the scene interaction
        private MyGeometry.Trackball ball = new Trackball(100, 100);
        /// <summary>
        /// A second trackball kept the same size as ball in OnSizeChanged; the handlers in this
        /// part only drive ball.
        /// </summary>
        private MyGeometry.Trackball editball = new Trackball(100, 100);
        /// <summary>
        /// Mouse positions are stored with y measured from the bottom of the control, so they match
        /// OpenGL window coordinates.
        /// </summary>
        private Vector2d currMousePosition = new Vector2d();
        private Vector2d prevMousePosition = new Vector2d();
        private Vector2d mouseDownPosition = new Vector2d();
        /// <summary>
        /// True between press and release; viewing drags are ignored when it is false, so moving
        /// with no button held does not rotate.
        /// </summary>
        private bool isMouseDown = false;
        private System.Drawing.RectangleF bigRect;
        public bool showModel = true;
        public bool showFinalArrangement = false;
        public bool showMeanArrangement = false;
        private double depthTolerance = -0.0001;
        /// <summary>
        /// Accumulated view transformation; each finished trackball drag is multiplied onto the
        /// left of it.
        /// </summary>
        private Matrix4d currTransformation = Matrix4d.IdentityMatrix();
        
        /// <summary>
        /// Points of the annotation being drawn with the right button; it is replaced on each right
        /// press and appended to allScreenAnnotatePoints on release.
        /// </summary>
        private List<Vector2d> screenAnnotatePoints = new List<Vector2d>();
        private List<List<Vector2d>> allScreenAnnotatePoints = new List<List<Vector2d>>();
        /// <summary>
        /// Points of the stroke being drawn with the left button, handled like the annotation list
        /// but with the left button.
        /// </summary>
        private List<Vector2d> screenStrokePoints = new List<Vector2d>();
        private List<List<Vector2d>> allScreenStrokePoints = new List<List<Vector2d>>();
        private List<Vector3d> samplepoints = new List<Vector3d>();
        public List<MeshRecord> meshes = new List<MeshRecord>();

        private bool useGLOrthoProjection = false;

        private OpenGLProjector glProjector = null;

        public int currSegmentIndex = 1;
        public bool showcomponentColor = true;
        /// <summary>
        /// Smaller side of the control in pixels, set in OnSizeChanged; panning divides mouse
        /// positions by it so pan distance does not depend on the window shape.
        /// </summary>
        private double scaleRatio = 0.0;
        private int[] faceClusterIndex = null;
        private Color strokeColor = Color.Black;
        public List<List<MeshComponent>> originalMeshComponents=null;
        public List<MeshComponent> metaComponents=null;
        public List<MeshComponent> meshComponents = null;
        public List<MeshComponent> selectedMeshComponents = new List<MeshComponent>();
        public List<ComponentGraphNode> selectedPANodes = new List<ComponentGraphNode>();
        
        public ComponentGraphNode selectedPANode = null;

        /// <summary>
        /// Edge type used when components are related; defaults to Underneath.
        /// </summary>
        public ComponentEdgeType componentTypeMode = ComponentEdgeType.Underneath;

        private ComponentGraph componentGraph = null;
        public ComponentGraph currentComponentGraph = null;
        
        // for 3D circle fitting
        private List<Circle3D> tmp_circles = null;
        private Circle3D prevFitCircle = null;
        private Circle3D currFitCircle = null;
        public List<Vector3d> contactPnts = new List<Vector3d>();
        

        private  Polygon selectedPolyFace = null;

        //for texture display
        private TextureImage txtureImage = null;

        private MeshComponent sourcecomponent = null;
        private MeshComponent targetcomponent = null;
        private MeshComponent selectcomponent = null;

        private Contact selectedContact = null;

        private List<CuboidMeshComponent> cuboidMeshComponents = new List<CuboidMeshComponent>();
        private List<string> synthesisTargetsFiles = new List<string>();
        
        public GraphMatchOption opt = null;
        public List<PartPair> allPartPairs = null;
        public PartPair currPair = null;
        public List<List<PA>> allFarrs = null;
        public List<SPA> currPATriplets = null;
        
        public double[,] M1 = null;
        public double[,] M1Similarity = null;
        public double[,] M2 = null;
        public double[,] M3 = null;
        public int[,][] matSPACorrespndence = null;
        
        public PA currPA = null;
        public ComponentGraphNode currPart = null;
        public SPA currSPA = null;
        public PArrPair currPAPair = null;
        public List<Vector2d> embeddingPoints = null;
        public List<PArrPair> allPAPairs = null;
        public VisGraphNode currSelectedVisNode = null;
        
        public List<List<PA>> allVotingPArrs = new List<List<PA>>();
        public List<List<double>> allVotingValues = new List<List<double>>();
        public List<PA> currVotingPArrs = null;
        public List<PA> finalPAs = null;
        public List<PA> finalConsistentArrangements = null;
        public List<PolyProxy> meanConsistentArrangement = null;
        public List<List<PolyProxy>> meanConsistentArrangementList = null;
        public List<double> consistentErrors = null;
        public List<PA> tmpConsistentArrangements = null;
        public List<double> currVotingValues = null;
        public List<ComponentGraph> currGraphs2Process;
        
        private int viswindowsize = 400;
        private VisGraph visgraph = null;
        private bool useBestCorrespondence = false;
        public int numFinalColors = -1;
        
        private double MRFBIGCONSTANT = 1000000.0;

        private bool bigRectangleExist = false;
        private Rectangle[,] embeddingRects = null;
        private double[,] embeddingRectGrays = null;
        public double[] points=null;   //grid
        public double[] pointsoclor=null;  //grid
        public int gridAxis=1;
        /// <summary>
        /// The four grid corners lie on the plane y = -0.5 at plus or minus gridWidth in x and z,
        /// the same height as bottomPoint.
        /// </summary>
        private Vector3d grid_p0 = new Vector3d(-gridWidth, -.50, gridWidth);
        private Vector3d grid_p1 = new Vector3d(gridWidth, -.50, gridWidth);
        private Vector3d grid_p2 = new Vector3d(-gridWidth, -.50, -gridWidth);
        private Vector3d grid_p3 = new Vector3d(gridWidth, -.50, -gridWidth);
        private Vector3d bottomPoint = new Vector3d(.0, -.5, .0);
        // Relational graph and properties
        public ModelGraph modelGraph = new ModelGraph();
        public bool drawModelGraph = true;
        //---- graph-view for exploring the relations
        public bool isGraphView = false;
        public bool showNodeTypeGroup = false;
        public GraphGroup graphGroup = new GraphGroup();
        //==== structure deformation
        public bool beginDeform = false;
        
        public bool withReplace = false;
        public bool withRandom = false;
        public int deformDir = -1;//0:x / 1:y / 2:z
        public int deformTime = 0;//1, 2, 3, 4
        private List<Tuple<int, int, double>> repConnsX = null;
        private List<Tuple<int, int, double>> repConnsY = null;
        private List<Tuple<int, int, double>> repConnsZ = null;
        private List<Tuple<int, int, double>> staticRPX = null;
        private List<Tuple<int, int, double>> staticRPY = null;
        private List<Tuple<int, int, double>> staticRPZ = null;
        private List<List<ModelGraphNode>> linkableNodesX = null, linkableNodesY = null, linkableNodesZ = null;
        private List<Subgraph> linkableSubgraphX = null, linkableSubgraphY = null, linkableSubgraphZ = null;
        private List<ModelGraphNode> xReplicables = null, yReplicables = null, zReplicables = null;
        private List<ModelGraphNode> xStretchable = null, yStretchable = null, zStretchable = null;// indices for intermediate result
        public ModelGraph originalModelGraph = null;

        // for editing
        public bool showSelectedBoxVertex = false;
        public List<Vector3d> selectedboxVertices = new List<Vector3d>();
        public List<ModelGraph> modelGraphs = new List<ModelGraph>();
        public int modelType = -1;
        public int deformDirection = -1;
        public int mcIdx = -1;
        //--- edit cut-points
        public List<DualEdge> orderDEs = null;
        public List<List<ModelGraphEdge>> cutPairs = null;
        public List<ModelGraphEdge> cutSet = null;
        public bool restart = false;
        //--- edit subgraph
        public List<List<Subgraph>> subgraphStack_h;
        public List<List<Subgraph>> subgraphStack_w;
        public List<ModelGraphNode> selectedSubgraphNodeSet = null;
        public List<ModelGraphNode> replaceSubgraphNodeSet = null;
        public int repGIdx = -1;
        //--- edit contact
        public List<Contact> selectedContacts = null;
        public List<int> mcindices = new List<int>();
        public List<int> connIndices = new List<int>();
        //--- edit graph collection
        public List<int> repNodeSetInds = null;
        public List<int> theNodeSetInds = null;
        public int numEditSubgraph = 0;
        public bool withReplication = false;

        //============================================================================================
        public MeshView()
        {
            // Layout is suspended and resumed with nothing added, so the control has no child
            // controls of its own.
            InitializeComponent();
            this.AutoMakeCurrent = true;//need to call glMakeCurrent everytime you want to call gl.
            InitializeContexts();
            InitOpenGL();
            // Colors come before materials because InitialRandomMaterials reads colorMall; both
            // use 53 entries so every material index has a matching color.
            InitialRandomColors(53);
            InitialRandomMaterials(53);
        }

        
        void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);

        }
        
        /// <summary>
        /// Builds bitmap font display lists from the paint event's device context so OpenGL can
        /// draw text with glCallLists.
        /// </summary>
        void BuildFont(PaintEventArgs pe)
        {
            // The GDI device context must be released back to the Graphics object, which happens
            // below before any exception is thrown.
            IntPtr fontHDC = pe.Graphics.GetHdc();
            IntPtr oldHandle = IntPtr.Zero;
            
            Font f = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            // Reserves 128 lists, one per character code 0 to 127.
            fontBase =(uint) Gl.glGenLists(128);
            IntPtr hFont = f.ToHfont();
            // The previous font handle is kept so it can be selected back into the device context
            // once the glyphs are built.
            oldHandle = SelectObject(fontHDC, hFont);
            bool flag = false;
            
            // Turns glyphs 0 to 127 of the selected font into the lists starting at fontBase; the
            // result is checked only after cleanup.
            flag = wglUseFontBitmaps(fontHDC, 0, 128, fontBase);
            
            // Restore the old font and release the context first, so a failed glyph build does not
            // leave the context held.
            SelectObject(fontHDC, oldHandle);
            pe.Graphics.ReleaseHdc(fontHDC);
            if (!flag)
                throw new System.Exception();
        }

        /// <summary>
        /// Fills colorMall with K random opaque colors, then overwrites the first fourteen slots
        /// and DEFAULTCOLORINDEX with fixed colors so low indices look the same on every run; K
        /// must be large enough to hold those slots.
        /// </summary>
        public void InitialRandomColors(int K)
        {
            Random r = new Random();
            colorMall = new Color[K];
            for (int i = 0; i < K; i++)
            {
                // Random.Next excludes its upper bound, so each channel falls in 0 to 254.
                colorMall[i] = Color.FromArgb(r.Next(0, 255), r.Next(0, 255), r.Next(0, 255));
            }

            // Offset for the fixed colors; with 0 they fill indices 0 to 13.
            int factor = 0;
            colorMall[factor + 0] = Color.FromArgb(228, 26, 28);
            colorMall[factor + 1] = Color.FromArgb(55, 126, 184);
            colorMall[factor + 2] = Color.FromArgb(77, 175, 74);
            colorMall[factor + 3] = Color.FromArgb(152, 78, 163);
            colorMall[factor + 4] = Color.FromArgb(166, 86, 40);
            colorMall[factor + 5] = Color.FromArgb(255, 255, 51);
            colorMall[factor + 6] = Color.FromArgb(7, 147, 140);
            colorMall[factor + 7] = Color.FromArgb(235, 62, 83);
            colorMall[factor + 8] = Color.FromArgb(52, 68, 211);
            colorMall[factor + 9] = Color.FromArgb(181, 181, 232);
            colorMall[factor + 10] = Color.FromArgb(181, 181, 232);
            colorMall[factor + 11] = Color.FromArgb(44, 178, 249);
            colorMall[factor + 12] = Color.FromArgb(122, 221, 173);
            colorMall[factor + 13] = Color.FromArgb(255, 127, 0);
            colorMall[DEFAULTCOLORINDEX] = Color.Gray;
            // The palette is created once; later calls only push the new colors into the existing
            // palette.
            if (colorpalette == null)
                colorpalette = new ColorPalette(colorMall, this);
            colorpalette.SetColors(colorMall);
        }

        /// <summary>
        /// Builds one RGBA float material per color by scaling each byte channel to 0..1 with alpha
        /// 1; for example (228, 26, 28) becomes about (0.894, 0.102, 0.110, 1).
        /// </summary>
        public void InitialRandomMaterials(int K)
        {
            Random r = new Random();
            materialMall = new float[K][];
            for (int i = 0; i < K; i++)
            {
                // With i below K the index equals i, so colorMall needs at least K entries.
                int index = i % K;
                materialMall[i] = new float[] {
                 colorMall[index].R/255.0f, colorMall[index].G/255.0f, colorMall[index].B/255.0f, 1.0f};
            }
        }


        /// <summary>
        /// Writes the color table as text: the count on the first line, then one "R G B" line per
        /// color, the format LoadColorScheme reads back.
        /// </summary>
        public void SaveColorScheme()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "";
            dlg.Filter = "Color File (*.clr;)|*.clr;";
            DialogResult res = dlg.ShowDialog(this);
            if (res == DialogResult.OK)
            {
                StreamWriter stream = new StreamWriter(dlg.FileName);
                // The count line lets the reader size its array before reading the color lines.
                stream.WriteLine(colorMall.Length);
                foreach (Color c in colorMall)
                {
                    stream.WriteLine(c.R + " " + c.G + " " + c.B);
                }
                stream.Close();
            }
        }


        /// <summary>
        /// Reads a color table written by SaveColorScheme and hands it to the palette; a missing or
        /// malformed line makes the parse calls throw.
        /// </summary>
        public void LoadColorScheme()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "";
            dlg.Filter = "Color Scheme File (*.clr;*.txt;)|*.clr;*.txt|All files (*.*)|*.*";
            dlg.CheckFileExists = true;
            DialogResult res = dlg.ShowDialog(this);
            if (res == DialogResult.OK)
            {
                StreamReader stream = new StreamReader(dlg.FileName);
                // Tokens may be separated by spaces or tabs.
                char[] separator = { ' ', '\t' };
                string buf = "";
                buf = stream.ReadLine();
                string[] tokens = buf.Split(separator);
                // Only the first token of the first line is read as the count; for example a line
                // "53" makes a 53-entry table.
                int count = int.Parse(tokens[0]);
                colorMall = new Color[count];
                for (int i = 0; i < count; i++)
                {
                    buf = stream.ReadLine();
                    tokens = buf.Split(separator);
                    // Each channel must parse as a byte, 0 to 255.
                    byte R = byte.Parse(tokens[0]);
                    byte G = byte.Parse(tokens[1]);
                    byte B = byte.Parse(tokens[2]);
                    colorMall[i] = Color.FromArgb(R, G, B);
                }
                stream.Close();

                // The palette receives the newly loaded array.
                colorpalette.COLORMALL = colorMall;
            }
        }

        #region -------- Relational graph ------------

        //=======================Structure Graph======================

        public void GetComponentMeshes()
        {
            // With no components on the view, they are loaded from the current component graph;
            // otherwise only components without their own mesh get one cut from the shown mesh.
            if (meshComponents == null)
                LoadMeshComponentsforGraph(currentComponentGraph);
            else
            {
                foreach (MeshComponent c in meshComponents)
                {
                    if (c.mesh == null)
                        c.CreateMesh(meshRecord.Mesh);
                }
            }
        }

        /// <summary>
        /// Loads a graph's mesh from a folder named after its class, splits it into components,
        /// stores both on the graph and gives each component its own mesh; a null graph is ignored.
        /// </summary>
        public void LoadMeshComponentsforGraph(ComponentGraph g)
        {
            if (g == null)
                return;
            string classname = g.classname;
            string dir = "D:\\Data\\Model Meshes\\man_made\\all_models\\" + classname + "\\";
            string objname = g.objfilename;
            string filename =  dir + objname;
            char[] separator = { '.' };
            // The text after the last dot is used as the file type passed to the Mesh reader.
            string[] fileNameInfo = filename.Split(separator);
            string filetype;
            if (fileNameInfo.Length > 0)
                filetype = fileNameInfo[fileNameInfo.Length - 1];
            else
                filetype = "obj";
            // An unreadable or missing file throws here, before the graph is changed.
            StreamReader stream = new StreamReader(filename);
            Mesh mesh = new Mesh(stream, filetype);
            g.mesh = mesh;
            stream.Close();
            // The shown record is replaced with one for the newly loaded mesh.
            meshRecord = new MeshRecord(mesh);
            meshComponents = DividMeshIntoCompnents(mesh);
            g.meshComponents = meshComponents;
            // The components are owned by the graph from here on; the view's list is cleared so it
            // does not keep them.
            meshComponents = null;
            foreach (MeshComponent c in g.meshComponents)
            {
                if (c.mesh == null)
                    c.CreateMesh(mesh);
            }
        }

        /// <summary>
        /// Setting a record first saves the live view transformation into the outgoing record and
        /// then takes the incoming record's own, so each mesh keeps its own camera; the view is
        /// then redrawn.
        /// </summary>
        public MeshRecord MeshRecord
        {
            get { return meshRecord; }
            set
            {
                if (meshRecord != null)
                    meshRecord.CurrentTransformation = currTransformation;
                meshRecord = value;
                if (meshRecord != null)
                    currTransformation = meshRecord.CurrentTransformation;
                this.Refresh();
            }
         }


        public EnumOperationMode CurrentMode
        {
            get { return currentMode; }
            set { currentMode = value; }
        }

        /// <summary>
        /// For each graph, snapshots the nodes if that has not been done, builds a cuboid component
        /// for every node still lacking one with a color cycled from colorMall, and then centres
        /// the graph.
        /// </summary>
        void GetCuboidComponents(List<ComponentGraph> graphs)
        {
            Program.OutputText("get cuboid components ...", true);
            foreach (ComponentGraph g in graphs)
            {
                // The original node list is filled once and reused on later calls.
                if (g.original_nodes.Count == 0)
                    g.StoreOriginalNodes();
                // Color cycling restarts for each graph, so the nth new node of every graph gets
                // the same color.
                int colorindex = 0;
                foreach (ComponentGraphNode n in g.original_nodes)
                {
                    if (n.cuboidMeshComponent == null)
                    {
                        CuboidMeshComponent c = new CuboidMeshComponent(n, n.meshfile);

                        // Index taken modulo the table length, so with 53 colors the 54th node
                        // reuses color 0.
                        c.color =n.color = colorMall[colorindex++ % colorMall.Length];
                    }
                }
                MoveToCenter(g);
            }
            Program.OutputText("done...", true);
        }


        /// <summary>
        /// Moves all original nodes of a graph so that the centre of the box around all their
        /// bounding boxes lands on the origin, moving node positions and cuboid meshes by the same
        /// amount.
        /// </summary>
        void MoveToCenter(ComponentGraph g)
        {
            List<PolyProxy> bbs = new List<PolyProxy>();

            foreach (ComponentGraphNode n in g.original_nodes)
            {
                ComponentGraphNode nn = n;
                bbs.Add(nn.boundingBox);
            }

            // One box enclosing every node's box; its centre sets the shift.
            PolyProxy bigbox=HelperFunction.FindBoundingBox(bbs);
            Vector3d minBigBox = bigbox.center.pos;
            // The shift is origin minus centre; a centre at (1, 2, 0) gives a move of (-1, -2, 0).
            Vector3d moveto = new Vector3d() - minBigBox;
            Matrix4d trans = Matrix4d.TranslationMatrix(moveto);
            foreach (ComponentGraphNode n in g.original_nodes)
            {
                ComponentGraphNode nn=n;
                // Node position and cuboid mesh are shifted by the same vector so they stay
                // aligned; each node needs a cuboid component by this point.
                nn.pos -= minBigBox;
                nn.cuboidMeshComponent.Transform(trans);
            }
        }

        #endregion
        //=======================Scene interaction and view rendering========================

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            
            Size size = this.Size;
            // A zero-size control, as when minimized, is skipped so scaleRatio and the trackball
            // bounds never become zero.
            if (size.Width == 0 || size.Height == 0)
                return;
            // For an 800 by 600 control scaleRatio is 600.
            scaleRatio = size.Width > size.Height ? size.Height : size.Width;

            // Both trackballs map mouse motion against the full control size.
            ball.SetBounds(size.Width * 1.0, size.Height * 1.0);
            editball.SetBounds(size.Width * 1.0, size.Height * 1.0);
            Refresh();
        }

        /// <summary>
        /// Records the press and begins the action for the current mode; the positions stored here
        /// are used again by the move and release handlers.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The clicked view becomes the active view for the rest of the program.
            Program.CurrentActiveView = this;
            
            // Window y grows downward; flipping it puts the origin at bottom-left, so with a
            // height of 600 a press at y = 100 is stored as 500.
            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            mouseDownPosition = currMousePosition;
            isMouseDown = true;
            switch (currentMode)
            {

                // Left rotates, middle pans and right scales the view.
                case EnumOperationMode.Viewing:
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            ball.Click(currMousePosition, Trackball.MotionType.Rotation);
                            break;
                        case MouseButtons.Middle:
                            // Pan uses the position divided by scaleRatio, and OnMouseMove divides
                            // in the same way so press and drag are in the same units.
                            ball.Click(currMousePosition/scaleRatio , Trackball.MotionType.Pan);
                            break;
                        case MouseButtons.Right:
                            ball.Click(currMousePosition, Trackball.MotionType.Scale);
                            break;
                    }
                    break;
                
                case EnumOperationMode.Sketching:
                    
                    // Each press starts a fresh point list; left presses start a stroke and right
                    // presses start an annotation.
                    if (e.Button == MouseButtons.Left)
                    {
                        screenStrokePoints = new List<Vector2d>();
                        screenStrokePoints.Add(currMousePosition);
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                    }
                    else if(e.Button==MouseButtons.Right)
                    {
                        screenAnnotatePoints = new List<Vector2d>();
                        screenAnnotatePoints.Add(currMousePosition);
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                        Refresh();
                    }
                    break;
                case EnumOperationMode.Picking:
                    break;

                case EnumOperationMode.ComponentGrouping:
                    if (e.Button == MouseButtons.Right)
                    {
                        // The right button opens the main form's context menu for grouping.
                        this.ContextMenuStrip = Program.GetFormMain().GetContextMenuStrip();
                        this.ContextMenuStrip.Show();
                    }
                    break;

                case EnumOperationMode.AddRelationGraphEdge:
                    // The first press fixes the source from the component under the cursor; every
                    // later press sets or replaces the target, since the source stays set.
                    if (sourcecomponent == null)
                        sourcecomponent = selectcomponent;
                    else
                        targetcomponent = selectcomponent;

                    this.Refresh();
                    break;
                //---- deformation event---------------------------------------------
                case EnumOperationMode.Deformation:
                    if (e.Button == MouseButtons.Left)
                    {
                        // Marks a drag in progress and resets the step counter for this drag.
                        beginDeform = true;
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                        deformTime = 0;
                    }
                    break;
                //==== Update a contact configuration
                case EnumOperationMode.UpdateContact:
                    break;
            }
        }
        /// <summary>
        /// Updates the cursor position and, depending on mode, continues a drag, extends a stroke,
        /// hit-tests a component or just redraws.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            
            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    // Trackball drags are only applied while a button is held since the last
                    // press.
                    if (isMouseDown)
                    {
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                ball.Drag(currMousePosition);
                                break;
                            case MouseButtons.Middle:
                                // Same scaling as in OnMouseDown, so the pan stays in the same
                                // units.
                                ball.Drag(currMousePosition/scaleRatio);
                                break;
                            case MouseButtons.Right:
                                ball.Drag(currMousePosition);
                                break;
                        }
                        Refresh();
                        
                    }
                    break;
                //------
                case EnumOperationMode.SpecifyContacts:
                    if (isMouseDown)
                    {
                        this.Refresh();// because there will the a selection being drawn on 
                    }
                    break;
                //----
                case EnumOperationMode.Sketching:
                    if (e.Button == MouseButtons.Left)
                    {
                        // A point is added only after moving more than one pixel from the last
                        // kept point, which keeps strokes from filling with duplicates.
                        if ((currMousePosition-prevMousePosition).Length()>1)
                        {
                            screenStrokePoints.Add(currMousePosition);
                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }
                        this.Refresh();
                    }
                    else if(e.Button==MouseButtons.Right)
                    {
                        if ((currMousePosition-prevMousePosition).Length()>1)
                        {
                            screenAnnotatePoints.Add(currMousePosition);
                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }
                        this.Refresh();
                    }
                    break;
                //--
                case EnumOperationMode.FitCircle3D:
                case EnumOperationMode.ComponentGrouping:
                    this.Refresh();
                    break;
                //----
                case EnumOperationMode.AddEraseSlotPoints:
                    this.Refresh();
                    break;
                //----
                case EnumOperationMode.SelectCuboidMeshComponent:
                    this.Refresh();
                    break;

                //----
                case EnumOperationMode.AddRelationGraphEdge:
                    // The component under the cursor is tracked on every move, so a press in
                    // OnMouseDown picks whatever is highlighted.
                    selectcomponent = SelectComponentsByPoint(currMousePosition);
                    this.Refresh();
                    break;
                //---- deformation event--------------------------------------
                case EnumOperationMode.Deformation:
                    if (beginDeform)
                    {
                    }
                    
                    Refresh();
                    break;
                //----
                case EnumOperationMode.UpdateContact:
                    
                    this.Refresh();
                    break;
            }
        }
        /// <summary>
        /// Finishes the action started on press: commits trackball motion, stores strokes, runs
        /// rectangle selections or fits a circle, depending on mode.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            
            // Cleared before the mode switch so no branch can leave a drag active.
            isMouseDown = false;
            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    // A release at the press position is treated as a click, and the view
                    // transformation is left as it is.
                    if (currMousePosition == mouseDownPosition)// left btn click on empty space
                        return;
                    // The drag just finished, as a matrix from the trackball.
                    Matrix4d trans = ball.GetMatrix();
                    
                    {
                        // Premultiplying puts the newest drag outermost, after all earlier ones.
                        currTransformation = trans * currTransformation;
                        ball.End();
                        // Ending the trackball resets its live matrix, so the preview in the
                        // render code does not add the same drag twice.
                        beginDeform = false;
                        Refresh();
                    }
                    break;
                
                case EnumOperationMode.Picking:
                    Refresh();
                    break;

                // edit visual guide using a selection rectangle
                //-----
                case EnumOperationMode.SpecifyContacts:
                    // Left selects a contact by rectangle; right assigns by rectangle and only
                    // when a contact is already selected.
                    if (e.Button == MouseButtons.Left)
                    {
                        SelectContactByRect();
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        if (selectedContact != null)
                            AssignContactByRect();
                    }
                    Refresh();
                    break;
                //---
                case EnumOperationMode.Sketching:
                    if (e.Button == MouseButtons.Left)
                    {
                        // The finished point list is kept; the next press starts a new list
                        // instead of clearing this one.
                        allScreenStrokePoints.Add(screenStrokePoints);
                        this.Refresh();
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        allScreenAnnotatePoints.Add(screenAnnotatePoints);
                        this.Refresh();
                    }
                    break;
                //---
                case EnumOperationMode.FitCircle3D:
                    // The circle is fitted once, when the button is released.
                    Fit3DCircle2SelectedPoints();
                    this.Refresh();
                    break;

                //----
                case EnumOperationMode.AssignTouchingConstraint:
                    break;


                //----
                case EnumOperationMode.ComponentGrouping:
                    // Only the left button selects by rectangle; right clicks opened the context
                    // menu on press.
                    if (e.Button == MouseButtons.Left)
                        SelectComponentsByRect();
                    this.Refresh();
                    break;
                //----
                case EnumOperationMode.Deformation:
                    // Ends the drag and clears any chosen axis, so the next drag starts with no
                    // axis chosen.
                    if (beginDeform)
                    {
                        beginDeform = false;
                        if (deformDir != -1)//then use mouse to move
                        {
                            deformDir = -1;
                        }
                    }
                    Refresh();
                    break;
                //----
                case EnumOperationMode.UpdateContact:
                    // Box vertices inside the rectangle are selected on release.
                    SelectBoxVertexByRect();
                    Refresh();
                    break;
            }
        }

        #region ------------------------ Edit arrangement graph ----------------------

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }
        #endregion
        #region ................Rendering....................
        
        /// <summary>
        /// Draws either the graph view or the 3D scene into a cleared buffer and swaps buffers; in
        /// design mode it defers to the base control instead of touching OpenGL.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!DesignMode)
            {
                // The GL context must be current before any GL call in this handler.
                this.MakeCurrent();
                
                // Clears to opaque-looking white with depth reset, so each frame starts empty.
                Gl.glClearColor(1f, 1f, 1f, 0f);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

                // isGraphView chooses the renderer; both paths end with a buffer swap.
                if (isGraphView)
                {
                    Render3dGraph();
                    SwapBuffers();
                }
                else
                {
                    Render3dScene();
                    SwapBuffers();
                }
            }
            else base.OnPaint(e);
            
        }
       
        /// <summary>
        /// Sets up the matrices and applies the live view transformation, which includes any
        /// trackball drag still in progress.
        /// </summary>
        void Render3dGraph()
        {
            InitMatrix();

            // The uncommitted trackball drag is applied on top of the saved transformation, so the
            // view follows the mouse before release.
            Matrix4d currentTransformation = ball.GetMatrix() * currTransformation;
           
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();

            Gl.glMultMatrixd(currentTransformation.Transpose().ToArray());// OpenGL array is in major column
            
            Gl.glEnable(Gl.GL_MULTISAMPLE);
            
            Gl.glPopMatrix();

            //->>>>---------------------------------------------------------------------------
           
            Gl.glPopMatrix();


        }
        

        /// <summary>
        /// Draws the texture image in pixel coordinates over the whole control.
        /// </summary>
        void Render2dScene()
        {
            Gl.glPushMatrix();
            Gl.glViewport(0, 0, Size.Width, Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Bottom and top are given as Height and 0, so y = 0 is the top row, the opposite of
            // the bottom-up mouse positions used elsewhere in this class.
            Glu.gluOrtho2D(0.0, Size.Width, Size.Height, 0.0);
           
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glPushMatrix();
            
            //->>>>---------------------------------------------------------------------------
            Gl.glColor3f(1, 1, 1);
            
            // Nothing is drawn when no texture image is set.
            if (txtureImage != null)
            {
                txtureImage.draw();
            }
           
            //<-------------------------------------------------------------------------
            Gl.glPopMatrix();
            Gl.glPopMatrix();
        }
        #endregion
    }

}
