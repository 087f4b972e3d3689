/*
 * Holds a mesh, its segmented components and many analysis results in an OpenGL view control, and
 * turns mouse input into view changes or editing actions according to an operation mode. Mouse
 * coordinates are flipped so y grows upward, and then each handler switches on currentMode. In
 * Viewing mode, drags feed a trackball whose matrix is folded into currTransformation on release;
 * other modes gather strokes, pick components or edit a body model. Construction creates the GL
 * context, builds the color and material tables, and prepares the spatial graphs before anything
 * is drawn. Painting builds a bitmap font once, clears the buffers, and draws the 2D overlay
 * before the 3D scene.
 */
using System;
using System.IO;
using System.Collections.Generic;


using System.Drawing;

using System.Windows.Forms;

using Tao.OpenGl;
using Tao.Platform.Windows;

using MyGeometry;


using MeshSegmentation;


using System.Runtime.InteropServices;


namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Imports the WGL call that turns glyphs of the font selected into a device context into
        /// consecutive display lists, starting at listBase.
        /// </summary>
        [DllImport("opengl32", EntryPoint = "wglUseFontBitmaps")]
        public static extern bool wglUseFontBitmaps(IntPtr hDC, [MarshalAs(UnmanagedType.U4)] uint first, [MarshalAs(UnmanagedType.U4)] uint count, [MarshalAs(UnmanagedType.U4)] uint listBase);

        /// <summary>
        /// GDI call that selects a font into a device context and returns the object selected
        /// before, which BuildFont uses to put the old font back.
        /// </summary>
        [DllImport("GDI32.DLL", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject([In]IntPtr hDC, [In]IntPtr font);
        /// <summary>
        /// Creates 128 display lists holding bitmaps of a bold 10 point Arial font, one for each
        /// character code from 0 to 127. The font is selected into the paint device context only
        /// for the wglUseFontBitmaps call. The old font is then restored and the context released
        /// before a failure is reported, so the HDC is handed back even when the glyph build fails.
        /// </summary>
        private void BuildFont(PaintEventArgs pe)
        {
            IntPtr ptr = pe.Graphics.GetHdc();
            IntPtr oldFont = System.IntPtr.Zero;
            System.Drawing.Font font = new System.Drawing.Font("Arial", 10.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));

            // glGenLists returns the first of 128 consecutive unused list names, so character code
            // c maps to list fontBase + c; for example 'A' (65) maps to fontBase + 65.
            fontBase = (uint)Tao.OpenGl.Gl.glGenLists(128);
            IntPtr oldfont = font.ToHfont();
            oldFont = SelectObject(ptr, oldfont);
            bool success = wglUseFontBitmaps(ptr, 0, 128, fontBase);
            SelectObject(ptr, oldFont);
            pe.Graphics.ReleaseHdc(ptr);

            if (!success)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Mesh currently shown. LoadMeshComponentsforGraph writes this field directly, which
        /// bypasses the property's transform swap.
        /// </summary>
        MeshRecord meshRecord = null;

        public MeshRecord MeshRecord
        {
            get { return meshRecord; }
            // Swapping meshes carries the view with each mesh: the outgoing record keeps the
            // current view matrix, and the incoming record's stored matrix becomes the view, so
            // switching back restores the earlier pose. Setting null keeps the current matrix and
            // only repaints.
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

        public ComponentGraph currgraph;

        /// <summary>
        /// False until the first paint builds the font display lists.
        /// </summary>
        bool initFont;
        /// <summary>
        /// First display list id from glGenLists; list fontBase + c draws character code c for any
        /// c below 128.
        /// </summary>
        public uint fontBase;

        public int gindex;
        public int spaIndex;
        public int paIndex;
        public int votingIndex;
        public int currVotingIndex;

        public ColorPalette colorpalette;

        /// <summary>
        /// Smaller of the control's width and height in pixels, set on resize. Pan positions are
        /// divided by it so pan speed does not depend on window size; an 800 by 600 control gives
        /// 600.
        /// </summary>
        double scaleRatio;
        /// <summary>
        /// Set on press and cleared on release; the move handler uses it to tell dragging from
        /// hovering.
        /// </summary>
        bool isMouseDown;

        float pointSize = 4.0f;
        Color pointColor = Color.Red;
        Color lineColor = Color.Black;


        /// <summary>
        /// Trackball for view navigation. OnSizeChanged keeps its bounds equal to the control size,
        /// and its pending motion is folded into currTransformation on mouse up.
        /// </summary>
        Trackball ball = new Trackball(100, 100);
        Trackball editball = new Trackball(100, 100);

        public int selectedFace = -1;

        /// <summary>
        /// Mouse positions in pixels with the origin at the bottom left, since the handlers store
        /// Height minus e.Y as y.
        /// </summary>
        Vector2d currMousePosition = new Vector2d(0, 0);
        Vector2d prevMousePosition = new Vector2d(0, 0);
        Vector2d mouseDownPosition = new Vector2d(0, 0);

        bool useGLOrthoProjection = false;
        public Rectangle screenCapRect = new Rectangle(0, 0, 800, 600); //capture screen in front

        OpenGLProjector glProjector;

        public bool showModel = true;
        double depthTolerance = -0.0001;
      
        /// <summary>
        /// Accumulated view transform. Each finished Viewing drag left-multiplies it by the
        /// trackball matrix, and the MeshRecord property swaps it in and out.
        /// </summary>
        Matrix4d currTransformation = Matrix4d.IdentityMatrix();

        /// <summary>
        /// Current right-button annotation stroke; the finished stroke is appended to
        /// allScreenAnnotatePoints on mouse up.
        /// </summary>
        List<Vector2d> screenAnnotatePoints = new List<Vector2d>();
        List<List<Vector2d>> allScreenAnnotatePoints = new List<List<Vector2d>>();

        /// <summary>
        /// Current left-button sketch stroke; the finished stroke is appended to
        /// allScreenStrokePoints on mouse up.
        /// </summary>
        List<Vector2d> screenStrokePoints = new List<Vector2d>();
        List<List<Vector2d>> allScreenStrokePoints = new List<List<Vector2d>>();

        List<Vector3d> samplepoints = new List<Vector3d>();

        public List<MeshRecord> meshes = new List<MeshRecord>();

        public int currSegmentIndex = 1;

        int[] faceClusterIndex;

        public List<List<MeshComponent>> originalMeshComponents;
        public List<MeshComponent> metaComponents;
        public List<MeshComponent> meshComponents;
        public ComponentGraphNode selectedPANode;
        Color strokeColor = Color.Black;


        #region properties for relation inference
        public List<MeshComponent> selectedMeshComponents = new List<MeshComponent>();
        public List<ComponentGraphNode> selectedPANodes = new List<ComponentGraphNode>();
        public ComponentEdgeType componentTypeMode = ComponentEdgeType.Underneath;

        #endregion

        #region fit circle
        private List<Circle3D> tmp_circles;
        private Circle3D prevFitCircle;
        private Circle3D currFitCircle;

        #endregion


        TextureImage txtureImage;
        Ellipsoid ellipsoid;

       

        Body humanbody;
        BodyNode selectedBodyNode;

        #region physics simulator
        public PhysicsSimulator simulator;
        #endregion

        ComponentGraph componentGraph;
        public ComponentGraph currentComponentGraph;

        /// <summary>
        /// Endpoints for AddRelationGraphEdge. selectcomponent tracks the component under the
        /// cursor; the first press copies it to sourcecomponent and the second to targetcomponent.
        /// </summary>
        MeshComponent sourcecomponent = null;
        MeshComponent targetcomponent = null;
        MeshComponent selectcomponent = null;

        
        Contact selectedContact;
        public GraphMatchOption opt;

        public List<PartPair> allPartPairs;

        public List<List<PA>> allFarrs;
        public PartPair currPair = null;

        public List<SPA> currPATriplets;

        private List<CuboidMeshComponent> cuboidMeshComponents = new List<CuboidMeshComponent>();

        private List<string> synthesisTargetsFiles = new List<string>();

        public List<List<PA>> allVotingPArrs = new List<List<PA>>();
        public List<List<double>> allVotingValues = new List<List<double>>();

        public double[,] M1, M1Similarity;
        public double[,] M2;
        public double[,] M3;
        public int[,][] matSPACorrespndence;

        public PA currPA;
        public ComponentGraphNode currPart;
        public SPA currSPA;
        public PArrPair currPAPair;

        public List<Vector2d> embeddingPoints;
        public List<PArrPair> allPAPairs;
        public VisGraphNode currSelectedVisNode;

        // use for showing 
        public List<PA> currVotingPArrs;

        public List<PA> finalPAs;
        public List<PA> finalConsistentArrangements;
        public List<PolyProxy> meanConsistentArrangement;
        public List<List<PolyProxy>> meanConsistentArrangementList;

        public List<double> consistentErrors;

        public List<PA> tmpConsistentArrangements;
        public List<double> currVotingValues;

        public List<ComponentGraph> currGraphs2Process; //use which spatial structure graphs for relation & arrangement inference
        private VisGraph visgraph;
        private bool useBestCorrespondence;

        int viswindowsize = 400;
        public int numFinalColors = -1;

        double MRFBIGCONSTANT = 1.0e6;

        #region related to show final arrangements
        public bool showFinalArrangement = false;
        public bool showMeanArrangement = false;

        private bool bigRectangleExist = false;
        private RectangleF bigRect;
        private Rectangle[, ] embeddingRects;
        private double[,] embeddingRectGrays;

        #endregion

        public double[] points;
        public double[] pointsoclor;

        Vector3d bottomPoint;

        #region these variabes are used to control the displaying
        public bool ShowSPA = false;
        public bool ShowPA = false;
        public bool ShowCuboidComponent = false;
        public bool ShowClusterColor = false;
        public bool ShowComponent = false;
        public bool showWireFrame = false;
        public bool ShowSolidMesh = false;
        public bool showOriginalComponents = false;
        
        public bool ShowComponentProxy = false;
        /// <summary>
        /// While this is true in SplitCuboidComponent mode, mouse moves no longer change
        /// selectedPANode, so the node chosen by hovering stays fixed until mouse up.
        /// </summary>
        public bool fixselection;
        public bool proxyFitted;

        #endregion

        #region grid settings
        public int gridAxis = 1;//x:0;y:1;
        /// <summary>
        /// The four grid corners span plus and minus gridWidth in x and z on the plane y = -0.5.
        /// For example, p0 is the (-x, +z) corner and p3 is the (+x, -z) corner.
        /// </summary>
        private Vector3d grid_p0 = new Vector3d(-gridWidth, -0.5, gridWidth);
        private Vector3d grid_p1 = new Vector3d(gridWidth, -0.5, gridWidth);
        private Vector3d grid_p2 = new Vector3d(-gridWidth, -0.5, -gridWidth);
        private Vector3d grid_p3 = new Vector3d(gridWidth, -0.5, -gridWidth);
        #endregion

        #region related to the selection of the mode
        /// <summary>
        /// Tells the mouse handlers how to interpret presses, drags and releases; each handler
        /// switches on the current value.
        /// </summary>
        public enum EnumOperationMode
        {
            Viewing = 0,        // navigate, rotate, pan, zoom-in/-out
            Sketching,          // sketch on a surface, select a remesh area

            SpecifyContacts,
            MoveHumanBody,
            EditHumanBody,
            SelectPATripletEmbedPt,

            Picking,
            
            ComponentGrouping,

            FitCircle3D,

            AddRelationGraphEdge,
            AddEraseSlotPoints,
            SplitCuboidComponent,
            SelectCuboidMeshComponent
        }

        EnumOperationMode currentMode = EnumOperationMode.Viewing;
        /// <summary>
        /// Setting the mode only changes the dispatch in the mouse handlers. It does not clear
        /// selections, strokes or a half-built edge left by the previous mode.
        /// </summary>
        public EnumOperationMode CurrentMode
        {
            get { return currentMode; }
            set { this.currentMode = value; }
        }
        #endregion
        /// <summary>
        /// The order matters: the GL contexts must exist before InitOpenGL runs, and the color
        /// table must be built before the material table, which reads its entries.
        /// </summary>
        public MeshView()
        {
            InitializeComponent();
            this.AutoMakeCurrent = true;

            

            this.InitializeContexts();

            InitOpenGL();

            // The same count of 53 sizes both tables, so each color index has a matching material.
            InitialRandomColors(53);
            InitialRandomMaterials(53);

            LoadSpatialGraphs();
            LoadContacts();
            ComputeGraphNodeFunctionalities();

            // Each loaded spatial graph is annotated with ground contacts, repetitions and meta
            // components before the first one is made current. If no graphs were loaded, currgraph
            // and both component lists stay unset.
            if (spatialgraphs != null)
            {
                foreach (ComponentGraph g in spatialgraphs)
                {
                    FindGroundTouching(g);
                    FindRepetitions(g);
                    BuildMetaComponents(g);
                }

                currgraph = spatialgraphs[0];

                meshComponents = currgraph.meshComponents;
                metaComponents = currgraph.metaComponents;
            }

            BuildDefaultHumanBody();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Fills colorMall with K random colors, then overwrites the first eight with a fixed set
        /// and the slot at DEFAULTCOLORINDEX with gray, so K must exceed 7 and DEFAULTCOLORINDEX.
        /// The palette is created on the first call and afterwards only receives the new array.
        /// </summary>
        public void InitialRandomColors(int K)
        {
            Random rand = new Random();

            colorMall = new Color[K];
            for (int i = 0; i < K; i++)
            {
                colorMall[i] = Color.FromArgb(rand.Next(0, 255), rand.Next(0, 255), rand.Next(0, 255));
            }
            int startindex = 0;
            colorMall[startindex] = Color.FromArgb(228, 26, 28);
            colorMall[startindex + 1] = Color.FromArgb(55, 126, 184);
            colorMall[startindex + 2] = Color.FromArgb(77, 175, 74);
            colorMall[startindex + 3] = Color.FromArgb(152, 78, 163);
            colorMall[startindex + 4] = Color.FromArgb(255, 127, 0);
            colorMall[startindex + 5] = Color.FromArgb(255, 255, 51);
            colorMall[startindex + 6] = Color.FromArgb(166, 86, 40);
            colorMall[startindex + 7] = Color.FromArgb(247, 129, 191);

            colorMall[DEFAULTCOLORINDEX] = Color.Gray;

            if (colorpalette == null)
                colorpalette = new ColorPalette(colorMall, this);
            colorpalette.SetColors(colorMall);
        }

        /// <summary>
        /// Builds one RGBA material per color, scaling each 0 to 255 channel into 0 to 1 with alpha
        /// 1; (228, 26, 28) becomes about (0.894, 0.102, 0.110, 1). Because i stays below K, idx
        /// equals i, so colorMall must already hold at least K entries.
        /// </summary>
        public void InitialRandomMaterials(int K)
        {
            Random rand = new Random();

            materialMall = new float[K][];
            for (int i = 0; i < K; i++)
            {
                int idx = i % K;
                materialMall[i] = new float[] { colorMall[idx].R / 255.0f, colorMall[idx].G / 255.0f, colorMall[idx].B / 255.0f, 1.0f };
            }
        }



        /// <summary>
        /// Writes the color table as plain text: the count on the first line, then one "R G B" line
        /// per color. This is the layout LoadColorScheme reads.
        /// </summary>
        public void SaveColorScheme()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "";
            dlg.Filter = "Color File (*.clr;)|*.clr;";

            DialogResult res = dlg.ShowDialog(this);
            if (res == DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(dlg.FileName);

                sw.WriteLine(colorMall.Length);
                foreach (Color c in colorMall)
                {
                    sw.WriteLine(c.R + " " + c.G + " " + c.B);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Reads a file in the SaveColorScheme layout, splitting on spaces or tabs. The first
        /// number sets the table size, and each following line supplies R, G and B values that must
        /// parse as bytes from 0 to 255, otherwise parsing throws. Only the palette receives the
        /// new array; materialMall keeps its earlier values.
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
                StreamReader sr = new StreamReader(dlg.FileName);

                char[] spliter = { ' ', '\t' };
                string s = "";
                s = sr.ReadLine();
                string[] ss = s.Split(spliter);
                // Only the first token of the first line is read, so a count line with trailing
                // text still works as long as it starts with the number.
                int K = int.Parse(ss[0]);

                colorMall = new Color[K];
                for (int k = 0; k < K; k++)
                {
                    s = sr.ReadLine();
                    ss = s.Split(spliter);
                    byte R = byte.Parse(ss[0]);
                    byte G = byte.Parse(ss[1]);
                    byte B = byte.Parse(ss[2]);
                    colorMall[k] = Color.FromArgb(R, G, B);
                }
                sr.Close();

                colorpalette.COLORMALL = colorMall;
            }
        }

        /// <summary>
        /// Makes sure component meshes exist. With no component list, it loads the model of the
        /// current component graph. Otherwise it builds the mesh of any component that lacks one
        /// from the shown mesh, which then requires meshRecord to be set.
        /// </summary>
        public void GetComponentMeshes()
        {
            if (meshComponents == null)
            {
                LoadMeshComponentsforGraph(this.currentComponentGraph);                
            }
            else
            {
                foreach (MeshComponent mc in meshComponents)
                {
                    if (mc.mesh == null)
                        mc.CreateMesh(meshRecord.Mesh);
                }
            }
        }

        /// <summary>
        /// Loads the graph's model file from a folder named after its class, splits it into
        /// components stored on the graph, and gives each component its own mesh. A null graph is
        /// ignored.
        /// </summary>
        public void LoadMeshComponentsforGraph(ComponentGraph g)
        {
            if (g == null)
                return;

            string classname = g.classname;
            string folderpath = "D:\\Data\\Model Meshes\\man_made\\all_models\\" +  classname + "\\";
            string modelfn = g.objfilename; 

            string filepath = folderpath +  modelfn;

            // The text after the last '.' in the path is taken as the file type and passed to the
            // Mesh reader; "chair_01.obj" gives "obj".
            char[] spliter = { '.' };
            string[] ss = filepath.Split(spliter);
            string fileType = "";
            if (ss.Length > 0)
                fileType = ss[ss.Length - 1];
            else
                fileType = "obj";

            StreamReader sr = new StreamReader(filepath);

            Mesh mesh = new Mesh(sr, fileType);

            g.mesh = mesh;

            sr.Close();

            // Assigns the field rather than the MeshRecord property, so the current view matrix is
            // not swapped and no repaint is triggered.
            this.meshRecord = new MeshRecord(mesh);
          

            // The components end up only on the graph; the view's own list is cleared again right
            // afterwards.
            this.meshComponents = DividMeshIntoCompnents(mesh);
            g.meshComponents = this.meshComponents;
            this.meshComponents = null;
            foreach (MeshComponent mc in g.meshComponents)
            {
                if (mc.mesh == null)
                    mc.CreateMesh(mesh);
            }
        }

        /// <summary>
        /// For every graph, records the original nodes if none are stored yet and builds a cuboid
        /// component for each node that lacks one. Node and cuboid get the same color, taken in
        /// turn from colorMall; with 53 colors the 54th node reuses the first. Each graph is then
        /// recentred.
        /// </summary>
        private void GetCuboidComponents(List<ComponentGraph> graphs)
        {
            Program.OutputText("get cuboid components ...", true);
            foreach (ComponentGraph g in graphs)
            {
                if (g.original_nodes.Count == 0)
                    g.StoreOriginalNodes();

                int colorIndex = 0;
                foreach (ComponentGraphNode node in g.original_nodes)
                {
                    if (node.cuboidMeshComponent == null)
                    {
                        CuboidMeshComponent cmc = new CuboidMeshComponent(node, node.meshfile);
                        cmc.color = node.color = colorMall[colorIndex++ % colorMall.Length];
                    }
                }
                MoveToCenter(g);
            }
            Program.OutputText("done...", true);
        }

        /// <summary>
        /// Recentres a graph at the origin. The bounding box enclosing all node boxes gives a
        /// center c, and every node position and cuboid mesh is moved by -c; c = (1, 2, 0) moves a
        /// node at (3, 2, 1) to (2, 0, 1). This needs each original node to have a
        /// cuboidMeshComponent.
        /// </summary>
        private void MoveToCenter(ComponentGraph g)
        {
            List<PolyProxy> boxes = new List<PolyProxy>();
            foreach (ComponentGraphNode node in g.original_nodes)
            {
                boxes.Add(node.boundingBox);
            }

            PolyProxy box = HelperFunction.FindBoundingBox(boxes);
            Vector3d center = box.center.pos;
            Matrix4d T = Matrix4d.TranslationMatrix(new Vector3d() - center);
            foreach (ComponentGraphNode node in g.original_nodes)
            {
                node.pos -= center;
                node.cuboidMeshComponent.Transform(T);
            }
        }

        /// <summary>
        /// A minimized control reports a zero size. Returning early keeps scaleRatio from becoming
        /// 0, which would make the pan divisions infinite.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            Size s = this.Size;
            if (s.Width == 0 || s.Height == 0)
                return;

            scaleRatio = (s.Width > s.Height) ? s.Height : s.Width;

            ball.SetBounds(s.Width * 1.0, s.Height * 1.0);
            editball.SetBounds(s.Width * 1.0, s.Height * 1.0);

            this.Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            Program.CurrentActiveView = this;

            // Window y grows downward, so it is flipped to match OpenGL's bottom-left origin; with
            // Height 600, a click at e.Y = 100 becomes y = 500.
            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            mouseDownPosition = currMousePosition;
            isMouseDown = true;

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            // The left, middle and right buttons start rotate, pan and scale. The
                            // pan start is divided by scaleRatio, and OnMouseMove divides its pan
                            // drag positions the same way, so both ends share units.
                            ball.Click(currMousePosition, Trackball.MotionType.Rotation);
                            break;
                        case MouseButtons.Middle:
                            ball.Click(currMousePosition / scaleRatio, Trackball.MotionType.Pan);
                            break;
                        case MouseButtons.Right:
                            ball.Click(currMousePosition, Trackball.MotionType.Scale);
                            break;
                    }
                    break;

                case EnumOperationMode.Sketching:
                    if (e.Button == MouseButtons.Left)
                    {
                        // Each left press starts a new list, so the stroke already added to
                        // allScreenStrokePoints on the previous release is left untouched.
                        screenStrokePoints = new List<Vector2d>();
                        screenStrokePoints.Add(currMousePosition);
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        screenAnnotatePoints = new List<Vector2d>();
                        screenAnnotatePoints.Add(currMousePosition);
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                        this.Refresh();
                    }
                    break;

                case EnumOperationMode.SelectPATripletEmbedPt:
                    if (currSPA != null)
                    {
                        foreach (Functionality f in currSPA.functionalities)
                        {
                            Program.OutputText(f + " ", false);
                        }
                        Program.OutputText("", true);
                    }
                    break;

                case EnumOperationMode.ComponentGrouping:
                    if (e.Button == MouseButtons.Right)
                    {
                        this.ContextMenuStrip = Program.GetFormMain().GetContextMenuStrip();
                        this.ContextMenuStrip.Show();
                    }
                    break;

                // Two presses build an edge: the first takes the hovered component as source and
                // the second as target. OnMouseUp adds the edge once both are set.
                case EnumOperationMode.AddRelationGraphEdge:
                    if (sourcecomponent == null)
                        sourcecomponent = selectcomponent;
                    else
                        targetcomponent = selectcomponent;
                    this.Refresh();
                    break;

                case EnumOperationMode.SplitCuboidComponent:
                    // A left press freezes the hovered node for splitting; any other button
                    // releases the freeze so that hovering selects again.
                    if (e.Button == MouseButtons.Left)
                        fixselection = true;
                    else
                        fixselection = false;
                    break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            currMousePosition = new Vector2d(e.X, this.Height - e.Y);

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    if (isMouseDown)
                    {
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                ball.Drag(currMousePosition);
                                break;
                            case MouseButtons.Middle:
                                ball.Drag(currMousePosition / scaleRatio);
                                break;
                            case MouseButtons.Right:
                                ball.Drag(currMousePosition);
                                break;
                        }
                        this.Refresh();
                    }
                    break;

                case EnumOperationMode.SpecifyContacts:
                    if (isMouseDown)
                        this.Refresh();
                    break;

                // With no button down, the body node under the cursor is picked; while a button is
                // down, the body is moved with MoveBody.
                case EnumOperationMode.MoveHumanBody:
                    if (isMouseDown)
                        MoveBody();
                    else
                        SelectBodyNodeByPoint();
                    this.Refresh();
                    break;

                case EnumOperationMode.EditHumanBody:
                    if (isMouseDown)
                        DeformSelectedBodyNode();
                    else
                        SelectBodyNodeByPoint();
                    this.Refresh();
                    break;

                case EnumOperationMode.SelectPATripletEmbedPt:
                    SelectSPAbyPoint(currMousePosition);
                    this.Refresh();
                    break;

                case EnumOperationMode.Sketching:
                    if (e.Button == MouseButtons.Left)
                    {
                        // A point is kept only when the cursor has moved more than one pixel since
                        // the last kept point, which avoids repeated samples at the same spot.
                        if ((currMousePosition - prevMousePosition).Length() > 1.0)
                        {
                            screenStrokePoints.Add(currMousePosition);
                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }
                        this.Refresh();
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        if ((currMousePosition - prevMousePosition).Length() > 1.0)
                        {
                            screenAnnotatePoints.Add(currMousePosition);
                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }
                        this.Refresh();
                    }
                    break;

                case EnumOperationMode.FitCircle3D:
                case EnumOperationMode.ComponentGrouping:
                case EnumOperationMode.AddEraseSlotPoints:
                case EnumOperationMode.SelectCuboidMeshComponent:
                    this.Refresh();
                    break;

                case EnumOperationMode.AddRelationGraphEdge:
                    selectcomponent = SelectComponentsByPoint(currMousePosition);
                    this.Refresh();
                    break;

                case EnumOperationMode.SplitCuboidComponent:
                    if (!fixselection)
                        SelectPANode(currMousePosition);
                    this.Refresh();
                    break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            isMouseDown = false;

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    // A click without movement leaves the view unchanged. Otherwise the trackball
                    // matrix is applied after the existing transform, so rotating by R after an
                    // earlier T gives R * T, and the drag is then ended on the trackball.
                    if (currMousePosition == mouseDownPosition)
                        break;
                    Matrix4d m = ball.GetMatrix();
                    currTransformation = m * currTransformation;
                    ball.End();
                    this.Refresh();
                    break;

                case EnumOperationMode.MoveHumanBody:
                case EnumOperationMode.EditHumanBody:
                    if (e.Button == MouseButtons.Left)
                    {
                        DeformUpdateSelectedBodyNode();
                        this.Refresh();
                    }
                    break;

                case EnumOperationMode.Picking:
                    this.Refresh();
                    break;

                case EnumOperationMode.SpecifyContacts:
                    if (e.Button == MouseButtons.Left)
                        SelectContactByRect();
                    else if (e.Button == MouseButtons.Right && selectedContact != null)
                        AssignContactByRect();
                    this.Refresh();
                    break;

                case EnumOperationMode.Sketching:
                    if (e.Button == MouseButtons.Left)
                    {
                        // The finished stroke list is appended by reference; the next press
                        // replaces screenStrokePoints with a new list rather than clearing it.
                        allScreenStrokePoints.Add(screenStrokePoints);
                        this.Refresh();
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        allScreenAnnotatePoints.Add(screenAnnotatePoints);
                        this.Refresh();
                    }
                    break;

                case EnumOperationMode.ComponentGrouping:
                    if (e.Button == MouseButtons.Left)
                        SelectComponentsByRect();
                    this.Refresh();
                    break;

                case EnumOperationMode.FitCircle3D:
                    Fit3DCircle2SelectedPoints();
                    this.Refresh();
                    break;

                case EnumOperationMode.AddRelationGraphEdge:
                    // The edge is added only on the release after the second press, and then all
                    // three endpoints are cleared for the next edge.
                    if (sourcecomponent != null && targetcomponent != null)
                    {
                        AddComponentEdge(sourcecomponent.componentIndex, targetcomponent.componentIndex, componentTypeMode);
                        sourcecomponent = null;
                        targetcomponent = null;
                        selectcomponent = null;
                    }
                    this.Refresh();
                    break;

                case EnumOperationMode.SplitCuboidComponent:
                    // Splitting happens only when a node was frozen by a left press, so a release
                    // after a right press never splits.
                    if (selectedPANode != null && fixselection)
                    {
                        SplitPANodeByRect();
                        this.Refresh();
                    }
                    break;
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// The font is built on the first paint because it needs the paint event's device context.
        /// The color and depth buffers are cleared, the 2D overlay is drawn before the 3D scene,
        /// and the back buffer is shown at the end.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!initFont)
            {
                BuildFont(e);
                initFont = true;
            }

            if (this.DesignMode)
            {
                base.OnPaint(e);
                return;
            }

            this.MakeCurrent();

            // White background with zero alpha.
            Gl.glClearColor(1.0f, 1.0f, 1.0f, 0.0f);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

            Render2dScene();
            Render3dScene();

            this.SwapBuffers();
        }

        /// <summary>
        /// Sets a pixel-space orthographic projection covering the whole control, then draws the
        /// texture image, if there is one, with the current color set to white.
        /// </summary>
        private void Render2dScene()
        {
            Gl.glPushMatrix();

            Gl.glViewport(0, 0, this.Size.Width, this.Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Top and bottom are swapped here, so y grows downward as in window coordinates. The
            // mouse positions stored by the handlers use the opposite, flipped y.
            Glu.gluOrtho2D(0, this.Size.Width, this.Size.Height, 0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            Gl.glPushMatrix();
            Gl.glColor3f(1.0f, 1.0f, 1.0f);
            if (txtureImage != null)
                txtureImage.draw();
            Gl.glPopMatrix();

            Gl.glPopMatrix();
        }
    }
}
