/*
 * Hosts the OpenGL view of the arrangement tool. The constructor creates the GL context, fills the
 * colour and material tables, and loads the spatial graphs and their contacts. It then runs
 * FindGroundTouching, FindRepetitions and BuildMetaComponents on each graph and shows the first
 * one. The mouse handlers act on currentMode: in Viewing they drive the trackball, and its drag is
 * folded into currTransformation on release, while other modes select, sketch, group or split
 * parts and request a repaint. OnPaint reads this shared state each frame and draws either the
 * single loaded mesh or the current component graph, then the overlays.
 */
namespace SmartArrangement{
	using Tao.OpenGl;
	using Tao.Platform.Windows;

	using System;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	using MyGeometry;
	using Jitter.Dynamics;
	using Jitter.Collision;
	using Jitter.LinearMath;
	using Jitter.Collision.Shapes;

	using Emgu.CV;
	using Emgu.CV.Structure;

	
    using MRFWrapper;

    public partial class MeshView : SimpleOpenGlControl {
        /// <summary>
        /// Smaller side of the control in pixels, set in OnSizeChanged; middle-button pan positions
        /// are divided by it before reaching the trackball.
        /// </summary>
        private double scaleRatio;
		private MeshRecord meshRecord = null;
        private EnumOperationMode currentMode = EnumOperationMode.Viewing;
        public ComponentGraph currgraph=null;
        [DllImport("opengl32")]
        public static extern bool wglUseFontBitmaps([In] IntPtr hDC, [In, MarshalAs(UnmanagedType.U4)] uint first, [In, MarshalAs(UnmanagedType.U4)] uint count, [In, MarshalAs(UnmanagedType.U4)] uint listBase);
        [DllImport("GDI32.DLL")]
        public static extern IntPtr SelectObject([In] IntPtr hDC, [In] IntPtr font);

        private Boolean initFont = false;
        public uint fontBase = 0;
        private float pointSize = 4;
        private Color pointColor = Color.Red;
        private Color lineColor = Color.Black;
        public int selectedFace = -1;
        public int gindex = 0;
        public int spaIndex = 0;
        public int paIndex = 0;
        public int votingIndex = 0;
        public int currVotingIndex = 0;
        /// <summary>
        /// Region read back by ScreenCaptureDefault, in OpenGL window coordinates whose origin is
        /// the bottom-left corner.
        /// </summary>
        public Rectangle screenCapRect = new Rectangle(0, 0, 800, 600);

        public bool ShowSPA=false;
        public bool ShowPA=false;
        public bool ShowCuboidComponent = false;
        public bool ShowClusterColor = false;
        public bool ShowComponent = false;
        public bool showWireFrame = false;
        public bool ShowSolidMesh = false;
        public bool showOriginalComponents = false;
        public bool ShowComponentProxy = false;
        public bool fixselection = false;
        public bool proxyFitted = false;
        public ColorPalette colorpalette = null;

        /// <summary>
        /// Committed view rotation, pan and scale; OnPaint draws with ball.GetMatrix() *
        /// currTransformation, so a drag in progress is previewed on top of it.
        /// </summary>
        private Matrix4d currTransformation = Matrix4d.IdentityMatrix();
        private Trackball ball = new Trackball( 100, 100);
        private Vector2d currMousePosition  = new Vector2d();
        private Vector2d prevMousePosition = new Vector2d();
        private Vector2d mouseDownPosition = new Vector2d();
        private Boolean isMouseDown = false;
        public bool showModel = true;
        public bool showFinalArrangement = false;
        public bool showMeanArrangement = false;
        private double depthTolerance = -0.0001;
        
        /// <summary>
        /// Point list of the right-button annotation being drawn; OnMouseUp appends the finished
        /// list to allScreenAnnotatePoints.
        /// </summary>
        private List<Vector2d> screenAnnotatePoints = new List<Vector2d>();
        private List<List<Vector2d>> allScreenAnnotatePoints = new List<List<Vector2d>>();
        /// <summary>
        /// Point list of the left-button stroke being drawn; OnMouseUp appends the finished list to
        /// allScreenStrokePoints.
        /// </summary>
        private List<Vector2d> screenStrokePoints = new List<Vector2d>();
        private List<List<Vector2d>> allScreenStrokePoints = new List<List<Vector2d>>();
        private List<Vector3d> samplepoints = null;

        // multi-meshes
        public List<MeshRecord> meshes = new List<MeshRecord>();

        private bool useGLOrthoProjection = false;
        private OpenGLProjector glProjector = null;
        public int currSegmentIndex = 1;
        private int[] faceClusterIndex = null;
        private Color strokeColor = Color.Black;

        public List<List<MeshComponent>> originalMeshComponents=null;
        public List<MeshComponent> metaComponents=null;
        public List<MeshComponent> meshComponents = null;
        public List<MeshComponent> selectedMeshComponents = new List<MeshComponent>();
        public List<ComponentGraphNode> selectedPANodes = new List<ComponentGraphNode>();
        public ComponentGraphNode selectedPANode = null;
        public ComponentEdgeType componentTypeMode = ComponentEdgeType.Underneath;
        private ComponentGraph componentGraph = null;
        public ComponentGraph currentComponentGraph = null;
        private List<Circle3D> tmp_circles = null;
        private Circle3D prevFitCircle = null;
        private Circle3D currFitCircle = null;
        public PhysicsSimulator simulator = null;
        private MeshComponent sourcecomponent = null;
        private MeshComponent targetcomponent = null;
        private MeshComponent selectcomponent = null;
        private Contact selectedContact = null;
        private List<CuboidMeshComponent> cuboidMeshComponents = new List<CuboidMeshComponent>();
        private List<String> synthesisTargetsFiles = new List<string>();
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
        public List<ComponentGraph> currGraphs2Process = null;
        private int viswindowsize = 400;
        private VisGraph visgraph = null;
        private Boolean useBestCorrespondence = false;
        public int numFinalColors = -1;
        private double MRFBIGCONSTANT = 1000000;
        private bool bigRectangleExist = false;
        private RectangleF bigRect;
        private Vector3d bottomPoint;
        private Rectangle[,] embeddingRects = null;
        private double[,] embeddingRectGrays = null;
        public double[] points = null;
        public double[] pointsoclor = null;
        public int gridAxis = 1;
        /// <summary>
        /// gridWidth must be a constant or static member, since a field initializer cannot read
        /// instance members; the three corners lie on the plane y = -0.5.
        /// </summary>
        Vector3d grid_p0 = new Vector3d(-gridWidth, -0.5, gridWidth);
        Vector3d grid_p1 = new Vector3d(gridWidth, -0.5, gridWidth);
        Vector3d grid_p2 = new Vector3d(-gridWidth, -0.5, -gridWidth);
        /// <summary>
        /// The construction steps run in a fixed order: the GL contexts exist before InitOpenGL,
        /// the colour table is filled before the materials that copy it, and the graphs are loaded
        /// before the per-graph passes below.
        /// </summary>
        public MeshView() {
            
    
            InitializeComponent();
            this.AutoMakeCurrent = true;
            this.InitializeContexts();
            this.InitOpenGL();
            // Both tables get 53 entries; the materials are built from colorMall, so colours must
            // come first.
            InitialRandomColors(53);
            InitialRandomMaterials(53);
            LoadSpatialGraphs();
            LoadContacts();
            ComputeGraphNodeFunctionalities();
			// Each graph is prepared once, here, so every graph has its ground, repetition and
			// meta-component data before it is shown.
			if (spatialgraphs != null) {
				foreach (ComponentGraph g in spatialgraphs) {
					this.FindGroundTouching(g);
					this.FindRepetitions (g);
					BuildMetaComponents (g);
				}
				// The first loaded graph becomes the one OnPaint draws, and its component lists
				// are shared with the view's fields.
				currgraph = spatialgraphs [0];
				meshComponents = currgraph.meshComponents;
				metaComponents = currgraph.metaComponents;
			}
		}
		#region Components and Variables

		/// <summary>
		/// Builds bitmap display lists for character codes 0 to 127 from a bold 10-point Arial
		/// font, so text can be drawn with glCallLists starting at fontBase.
		/// </summary>
		private void BuildFont(PaintEventArgs pe){
			IntPtr hDC = pe.Graphics.GetHdc();
			IntPtr oldFont = IntPtr.Zero;
			Font font = new Font("Arial", 10f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			// Reserves 128 consecutive display list names; character code c is drawn by list
			// fontBase + c.
			fontBase = (uint)Gl.glGenLists(128);
			IntPtr hFont = font.ToHfont();
			oldFont = SelectObject(hDC, hFont);
			// The GDI font must be selected into the device context while wglUseFontBitmaps reads
			// its glyphs.
			bool result = wglUseFontBitmaps(hDC, 0, 128, fontBase);
			// The previous font is selected back and the HDC released before the result is
			// checked, so a failure still leaves the Graphics object usable.
			SelectObject(hDC, oldFont);
			pe.Graphics.ReleaseHdc(hDC);
			if (!result)
				throw new Exception();
		}
		
		/// <summary>
		/// Fills colorMall with K random colours, overwrites the first eight with fixed colours,
		/// and sets the default entry to gray; the palette is created on first use and updated on
		/// later calls.
		/// </summary>
		public void InitialRandomColors(int K){
			Random random = new Random ();
			colorMall = new Color[K];
			int i=0;
			for(i=0;i<K;i++){
				// Random.Next(0,255) returns 0 to 254, so no random channel reaches full
				// intensity.
				colorMall[i] = Color.FromArgb(random.Next(0,255),random.Next(0,255),random.Next(0,255));
			}
			bool index = false;
			if (!index) {
				int j = 0;
				// Entries 0 to 7 are always replaced with fixed colours, so only entries from 8 up
				// stay random; K must therefore be at least 8.
				colorMall [0] = Color.FromArgb (228, 26, 28);
				colorMall [1 + j] = Color.FromArgb(55,126,184);
				colorMall [2 + j] = Color.FromArgb(77,175,74);
				colorMall [3 + j] = Color.FromArgb(152,78,163);
				colorMall [4 + j] = Color.FromArgb(255,127,0);
				colorMall [5 + j] = Color.FromArgb(255,255,51);
				colorMall [6 + j] = Color.FromArgb(166,86,40);
				colorMall [7 + j] = Color.FromArgb(247,129,191);
			}
			// Set after the fixed colours, so this index shows gray even if it falls within 0 to
			// 7; OnPaint uses it for parts left out of the current PA or SPA.
			colorMall[DEFAULTCOLORINDEX]= Color.Gray;
			if (colorpalette == null)
				colorpalette = new ColorPalette(colorMall, this);
			colorpalette.SetColors(colorMall);
		}

		/// <summary>
		/// Gives each colour an RGBA material entry with channels scaled from 0-255 to 0-1 and
		/// alpha 1; for example (255,127,0) becomes {1.0, 0.498, 0.0, 1.0}.
		/// </summary>
		public void InitialRandomMaterials(int K){
			Random r = new Random();
			materialMall = new float[K][];
			for (int i = 0; i < K; i++) {
				// Since i runs below K, i % K equals i, so material i copies colour i.
				int index = i % K;
				materialMall[i] = new float[] {
				 colorMall[index].R/255.0f, colorMall[index].G/255.0f, colorMall[index].B/255.0f, 1.0f};
			}
		}

		/// <summary>
		/// Writes the colour table in the format LoadColorScheme reads: a count line, then one "R G
		/// B" line per colour.
		/// </summary>
		public void SaveColorScheme(){
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.FileName = "";
			saveDialog.Filter = "Color File (*.clr;)|*.clr;";
			DialogResult dr = saveDialog.ShowDialog(this);
			if(dr==DialogResult.OK){
				StreamWriter sw = new StreamWriter(saveDialog.FileName);
				sw.WriteLine(colorMall.Length);
				foreach(Color c in colorMall){
					sw.WriteLine(c.R+" "+c.G+" "+c.B);
				}
				sw.Close();
			}
		}

		/// <summary>
		/// Replaces colorMall with the colours from a text file whose first line holds the count
		/// and whose following lines hold R, G and B separated by spaces or tabs.
		/// </summary>
		public void LoadColorScheme(){
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.FileName = "";
			openDialog.Filter = "Color Scheme File (*.clr;*.txt;)|*.clr;*.txt|All files (*.*)|*.*";
			openDialog.CheckFileExists = true;

			DialogResult dr = openDialog.ShowDialog(this);
			if(dr==DialogResult.OK){
				StreamReader sr = new StreamReader(openDialog.FileName);
				char[] delimiters = new char[] {' ', '\t'};
				string line="";
				line = sr.ReadLine();
				string[] splitString = line.Split(delimiters);
				// The count decides how many lines are read; a file with fewer lines fails at the
				// Split on a null line.
				int numcolors = int.Parse(splitString[0]);
				colorMall = new Color[numcolors];
				for(int i=0;i<numcolors;i++){
					line = sr.ReadLine();
					splitString = line.Split(delimiters);
					byte r = byte.Parse(splitString[0]);
					byte g = byte.Parse(splitString[1]);
					byte b = byte.Parse(splitString[2]);
					// byte.Parse accepts only 0 to 255, so an out-of-range channel throws instead
					// of wrapping.
					colorMall[i] =Color.FromArgb((int)r, (int)g, (int)b);
				}
				sr.Close();
				// The palette receives the new array, so palette and view share the same colour
				// table.
				colorpalette.COLORMALL = colorMall;
			}
		}

		/// <summary>
		/// Makes sure component meshes exist: with no component list it loads them for
		/// currentComponentGraph, otherwise it builds each missing component mesh from the loaded
		/// mesh record.
		/// </summary>
		public void GetComponentMeshes(){
			if (meshComponents == null)
				LoadMeshComponentsforGraph (currentComponentGraph);
			else {
				// This branch reads meshRecord.Mesh, so a mesh record must already be set.
				foreach(MeshComponent mc in meshComponents)
					if(mc.mesh==null)
						mc.CreateMesh(meshRecord.Mesh);
			}
		}

		/// <summary>
		/// Reads the model file of graph g, stores the mesh on the graph, splits it into
		/// components, and builds each component's own mesh; a null graph does nothing.
		/// </summary>
		public void LoadMeshComponentsforGraph(ComponentGraph g){
			if (g == null)
				return;
			string classname = g.classname;
			// The file path is a fixed folder, then the graph's class name as a subfolder, then
			// its model file name.
			string path = "D:\\Data\\Model Meshes\\man_made\\all_models\\"+classname+"\\";
			string filename = g.objfilename;
			string obj = path+filename;
			// String.Split always returns at least one piece, so the suffix is the text after the
			// last dot; with no dot it would be the whole path.
			string[] splitString_forSuffix = obj.Split('.');
			string suffix = "obj";
			if (splitString_forSuffix.Length > 0)
				suffix = splitString_forSuffix [splitString_forSuffix.Length - 1];
			StreamReader sr = new StreamReader (obj);
			Mesh mesh = new Mesh (sr, suffix);
			g.mesh = mesh;
			sr.Close ();
			
			// Assigned to the field, not the MeshRecord property, so no transformation is swapped
			// and no repaint is triggered here.
			this.meshRecord = new MeshRecord (mesh);
			// The components are stored on the graph, and the view's own list is cleared just
			// after, so GetComponentMeshes will load again through this method on its next call.
			this.meshComponents = DividMeshIntoCompnents (mesh);
			g.meshComponents = this.meshComponents;
			
			this.meshComponents = null;
			foreach(MeshComponent mc in g.meshComponents)
				if(mc.mesh==null)
					mc.CreateMesh(mesh);
		}
		/// <summary>
		/// Each mesh record keeps its own view: the setter saves the current transformation into
		/// the outgoing record and restores the incoming record's transformation before repainting.
		/// </summary>
		public MeshRecord MeshRecord{
			get { return meshRecord; }
			set{
				if(meshRecord!=null)
					meshRecord.CurrentTransformation = this.currTransformation;
				meshRecord=value;
				if(meshRecord!=null)
					this.currTransformation = meshRecord.CurrentTransformation;
				this.Refresh();
			}
		}
		public EnumOperationMode CurrentMode{
			get{ return currentMode; }
			set{ currentMode = value;
			}
		}
		#endregion
		#region InitializeComponent
		private void InitializeComponent(){
			this.SuspendLayout();
			this.ResumeLayout(false);
		}
        // get cube component for arrangement synthesis
        private void GetCuboidComponents(List<ComponentGraph> graphs) {
            Program.OutputText("get cuboid components ...",true);
            foreach (ComponentGraph g in graphs) {
                // Original nodes are stored on first use, so later passes keep working from the
                // same node list.
                if(g.original_nodes.Count==0)
                    g.StoreOriginalNodes();
                // cindex advances only for nodes that receive a new cuboid, and the modulo wraps
                // it around the colour table, so with 53 colours the 54th new cuboid reuses colour
                // 0.
                int cindex = 0;
                foreach (ComponentGraphNode node in g.original_nodes) {
                    if (node.cuboidMeshComponent == null) {
                        CuboidMeshComponent cuboidComponent = new CuboidMeshComponent(node, node.meshfile);
                        // The node and its cuboid get the same colour, so the part and its box
                        // match on screen.
                        cuboidComponent.color = node.color = colorMall[cindex++ % colorMall.Length];
                    }
                }
                // Centring runs after every cuboid of the graph has been made, since it transforms
                // each node's cuboid.
                MoveToCenter(g);
            }
            Program.OutputText("done...",true);
        }

        /// <summary>
        /// Moves a graph so that the bounding box around all its original nodes is centred at the
        /// origin, shifting node positions and their cuboid components by the same translation.
        /// </summary>
        private void MoveToCenter(ComponentGraph g) {
            List<PolyProxy> boxes = new List<PolyProxy>();
            foreach (ComponentGraphNode n in g.original_nodes) {
                ComponentGraphNode node = (ComponentGraphNode)n;
                boxes.Add(node.boundingBox);
            }
            PolyProxy bbox = HelperFunction.FindBoundingBox(boxes);
            Vector3d center = bbox.center.pos;
            // The translation is the origin minus the centre; for a centre of (1,0,2), a node at
            // (1.5,0,2) moves to (0.5,0,0).
            Matrix4d mat = Matrix4d.TranslationMatrix(new Vector3d() - center);
            foreach (ComponentGraphNode n in g.original_nodes) {
                ComponentGraphNode node = (ComponentGraphNode)n;
                node.pos -= center;
                node.cuboidMeshComponent.Transform(mat);
            }
        }
		#endregion
		#region UI Interface
		/// <summary>
		/// Keeps the pan scale and the trackball bounds in step with the control size.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e){
			base.OnSizeChanged(e);
			Size currentSize = this.Size;
			// A minimised or collapsed control reports zero width or height; returning here leaves
			// scaleRatio nonzero for later divisions.
			if(currentSize.Width==0 || currentSize.Height==0)
				return;
			// Uses the smaller side, so an 800 by 600 view gives 600.
			scaleRatio = currentSize.Width>currentSize.Height? currentSize.Height:currentSize.Width;
            ball.SetBounds(currentSize.Width * 1.0, currentSize.Height * 1.0);
            this.Refresh();
		}

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            Program.CurrentActiveView = this;
			// Window y grows downward but OpenGL y grows upward, so y is flipped; with a height of
			// 600, a click at e.Y = 100 becomes y = 500.
			currMousePosition = new Vector2d( e.X, Height - e.Y );
            mouseDownPosition = currMousePosition;
            isMouseDown = true;
            switch (currentMode) {
                case EnumOperationMode.Viewing: {
                        switch (e.Button) {
                            case MouseButtons.Left: {
                                    ball.Click(currMousePosition, Trackball.MotionType.Rotation);
                                    break;
                                }
                            case MouseButtons.Middle: {
                                    // Pan positions are scaled by scaleRatio, matching the scaled
                                    // positions OnMouseMove passes to ball.Drag for the middle
                                    // button.
                                    ball.Click(currMousePosition / scaleRatio, Trackball.MotionType.Pan);
                                    break;
                                }
                            case MouseButtons.Right: {
                                    ball.Click(currMousePosition, Trackball.MotionType.Scale);
                                    break;
                                }
                        }
                        break;
                    }
                case EnumOperationMode.Sketching: {
                        if (e.Button == MouseButtons.Left) {
                            // Each left press starts a new stroke list instead of clearing the old
                            // one, because the previous list is already held in
                            // allScreenStrokePoints.
                            screenStrokePoints = new List<Vector2d>();
                            screenStrokePoints.Add(currMousePosition);
                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }
                        // annotate
                        else if (e.Button == MouseButtons.Right) {
                            screenAnnotatePoints = new List<Vector2d>();
                            screenAnnotatePoints.Add(currMousePosition);
                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                            this.Refresh();
                        }
                        break;
                    }
                case EnumOperationMode.Picking: {
                        break;
                    }
                case EnumOperationMode.SelectPartEmbedPt: {
                        if (currPA != null) {
                            foreach (Functionality f in currPA.functionalities) {
                                Program.OutputText(f + " ",false);
                            }
                            Program.OutputText("",true);
                        }
                        break;
                    }
                case EnumOperationMode.VisGraphNodeNavigation: {
                        break;
                    }
                case EnumOperationMode.SelectPATripletEmbedPt: {
                        if (currSPA != null) {
                            foreach (Functionality f in currSPA.functionalities) {
                                Program.OutputText(f + " ",false);
                            }
                            Program.OutputText("",true);
                        }
                        break;
                    }
                case EnumOperationMode.ComponentGrouping: {
                        // The right button opens the main form's context menu, while the left
                        // button's drag is handled on release as a rectangle selection.
                        if (e.Button == MouseButtons.Right) {
                            this.ContextMenuStrip = Program.GetFormMain().GetContextMenuStrip();
                            this.ContextMenuStrip.Show();
                        }
                        break;
                    }
                case EnumOperationMode.AddRelationGraphEdge: {
                        // The first press takes the component under the cursor as the source and
                        // the second press takes it as the target; OnMouseUp adds the edge once
                        // both are set.
                        if (sourcecomponent == null)
                            sourcecomponent = selectcomponent;
                        else
                            targetcomponent = selectcomponent;
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.SplitCuboidComponent: {
                        // A left press freezes the node under the cursor so OnMouseMove stops
                        // changing it; any other button releases the freeze.
                        if (e.Button == MouseButtons.Left)
                            fixselection = true;
                        else
                            fixselection = false;
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Tracks the cursor in OpenGL window coordinates and, depending on currentMode, drags the
        /// trackball, updates hover selections or extends a stroke, then repaints.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            currMousePosition = new Vector2d( e.X, Height - e.Y);
            switch (currentMode) {
                case EnumOperationMode.Viewing: {
                        if( isMouseDown ) {
                            switch (e.Button) {
                                case MouseButtons.Left: {
                                        ball.Drag(currMousePosition);
                                        break;
                                    }
                                case MouseButtons.Middle: {
                                        ball.Drag(currMousePosition / scaleRatio);
                                        break;
                                    }
                                case MouseButtons.Right: {
                                        ball.Drag(currMousePosition);
                                        break;
                                    }
                            }
                            this.Refresh();
                        }
                        break;
                    }
                case EnumOperationMode.SpecifyContacts: {
                        if (isMouseDown) {
                            this.Refresh();
                        }
                        break;
                    }
                case EnumOperationMode.SelectPartEmbedPt: {
                        SelectPart(currMousePosition);
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.SelectPATripletEmbedPt: {
                        SelectSPAbyPoint(currMousePosition);
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.VisGraphNodeNavigation: {
                        if (visgraph != null) {
                            if (isMouseDown) {
                                MoveVisGraphNode(mouseDownPosition, currMousePosition);
                            } else {
                                SelectVisGraphNode(currMousePosition);
                            }
                            this.Refresh();
                        }
                        break;
                    }
                case EnumOperationMode.Sketching: {
                        if (e.Button == MouseButtons.Left) {
                            // A point is kept only when it lies more than one pixel from the last
                            // kept point; a move from (10,10) to (10.5,10.5) has length about 0.71
                            // and is skipped.
                            if ((currMousePosition - prevMousePosition).Length() > 1.0) {
                                screenStrokePoints.Add(currMousePosition);
                                prevMousePosition.x = currMousePosition.x;
                                prevMousePosition.y = currMousePosition.y;
                            }
                            this.Refresh();
                        }
                        // annotate
                        else if (e.Button == MouseButtons.Right) {
                            if ((currMousePosition - prevMousePosition).Length() > 1.0) {
                                screenAnnotatePoints.Add(currMousePosition);
                                prevMousePosition.x = currMousePosition.x;
                                prevMousePosition.y = currMousePosition.y;
                            }
                            this.Refresh();
                        }
                        break;
                    }
                case EnumOperationMode.FitCircle3D:
                case EnumOperationMode.ComponentGrouping: {
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.AddEraseSlotPoints: {
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.SelectCuboidMeshComponent: {
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.AddRelationGraphEdge: {
                        // The hover pick is recorded on every move, so OnMouseDown takes whichever
                        // component is under the cursor at the press.
                        selectcomponent = SelectComponentsByPoint(currMousePosition);
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.SplitCuboidComponent: {
                        // While the selection is frozen by a left press, hovering no longer
                        // changes the selected node.
                        if (!fixselection) {
                            SelectPANode(currMousePosition);
                        }
                        this.Refresh();
                        break;
                    }
            }
        }

        /// <summary>
        /// Finishes the action started by the press: it commits the trackball drag, stores a
        /// finished stroke, or applies a rectangle selection, contact assignment, circle fit, edge
        /// or split.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e){
			base.OnMouseUp(e);
			currMousePosition = new Vector2d( e.X, Height - e.Y);
			isMouseDown = false;
			switch(currentMode){
				case EnumOperationMode.Viewing:{
					// A press and release at the same point skips the commit and the repaint, so a
					// plain click leaves the view unchanged.
					if(currMousePosition == mouseDownPosition)
						return;
					Matrix4d mat = ball.GetMatrix();
					// The drag matrix is multiplied on the left, so the latest drag applies after
					// the earlier committed ones, as in the preview OnPaint draws.
					currTransformation = mat*currTransformation;
					ball.End();
					this.Refresh();
					break;
				}
                case EnumOperationMode.SelectPATripletEmbedPt: {
                        break;
                    }
                case EnumOperationMode.SelectPartEmbedPt: {
                        break;
                    }
                case EnumOperationMode.VisGraphNodeNavigation: {
                        if (visgraph != null) {
                            UpdateVisGraphNode();
                            this.Refresh();
                        }
                        break;
                    }
                case EnumOperationMode.Picking: {
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.SpecifyContacts: {
                        // The left button selects a contact inside the dragged rectangle; the
                        // right button assigns one only if a contact is already selected.
                        if (e.Button == MouseButtons.Left) {
                            SelectContactByRect();
                        } else if (e.Button == MouseButtons.Right) {
                            if (selectedContact != null)
                                AssignContactByRect();
                        }
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.Sketching: {
                        if (e.Button == MouseButtons.Left) {
                            allScreenStrokePoints.Add(screenStrokePoints);
                            this.Refresh();
                        }
                        // annotate
                        else if (e.Button == MouseButtons.Right) {
                            allScreenAnnotatePoints.Add(screenAnnotatePoints);
                            this.Refresh();
                        }
                        break;
                    }
                case EnumOperationMode.ComponentGrouping: {
                        if (e.Button == MouseButtons.Left)
                            SelectComponentsByRect();
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.FitCircle3D: {
                        Fit3DCircle2SelectedPoints();
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.AddRelationGraphEdge: {
                        // With two clicks, the first release sees no target and does nothing; the
                        // second release adds the edge and clears source, target and hover so a
                        // new pair can start.
                        if (sourcecomponent != null && targetcomponent != null) {
                            AddComponentEdge(sourcecomponent.componentIndex, targetcomponent.componentIndex, componentTypeMode);
                            sourcecomponent = null;
                            targetcomponent = null;
                            selectcomponent = null;
                        }
                        this.Refresh();
                        break;
                    }
                case EnumOperationMode.SplitCuboidComponent: {
                        if (selectedPANode != null) {
                            // The split runs only when a left press froze the selection, so a
                            // release with another button does not split.
                            if (fixselection) {
                                SplitPANodeByRect();
                                this.Refresh();
                            }
                        }
                        break;
                    }
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e){
			base.OnMouseDoubleClick(e);
		}
        
        /// <summary>
        /// Redraws the whole scene with the trackball-and-view transformation: the mesh or graph,
        /// then overlays such as selections, grid, strokes and the vis graph, then swaps buffers.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            #region Label Font
            // The font lists are built once, on the first paint, because BuildFont needs the
            // device context that PaintEventArgs provides.
            if (!initFont) {
                BuildFont(e);
                initFont = true;
            }
            #endregion
            // In the designer, only the base painting runs and no OpenGL calls are made.
            if (this.DesignMode) {
                base.OnPaint(e);
                return;
            }
            // The GL context is made current before any GL call, since several views may share the
            // thread.
            base.MakeCurrent();
            InitMatrix();
            // The same product is rebuilt in ObtainGLProjector, so picking sees the matrices drawn
            // here.
            Matrix4d m = ball.GetMatrix() * currTransformation;

            Gl.glClearColor(1, 1, 1, 0);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            // Behind the scene: the last matrix picture (M1-M3), out of the VisGraph's way.
            if (currentMode != EnumOperationMode.VisGraphNodeNavigation)
                DrawEmbeddingRects();
            #region Transformation
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            // In perspective mode the view matrix is pushed and multiplied on top of InitMatrix's
            // setup and popped at the end; in ortho mode it replaces the modelview. The matrix is
            // transposed because OpenGL reads the 16 values column by column.
            if (!useGLOrthoProjection) {
                Gl.glPushMatrix();
                Gl.glMultMatrixd(m.Transpose().ToArray());
            }
            else { Gl.glLoadMatrixd(m.Transpose().ToArray()); }
            #endregion

            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);

            // A loaded mesh record takes priority: when it holds a mesh, the graph scene below is
            // not drawn.
            if (meshRecord != null && meshRecord.Mesh != null) {
                #region Render Mesh
                if (showModel)
                    DrawFlatShaded_Color(meshRecord.Mesh);
                if (meshComponents != null && showModel) {
                    foreach (MeshComponent mc in meshComponents) {
                        if(!ShowSolidMesh)
                            DrawTransparent(mc.mesh, colorMall[mc.colorIdx]);
                        else
                            DrawFlatShaded(mc.mesh, colorMall[mc.colorIdx]);
                        if (showWireFrame)
                            DrawWireframe(mc.mesh, Color.Green);
                    }
                }

                if (currentMode == EnumOperationMode.AddRelationGraphEdge) {
                    if (selectcomponent != null) {
                        DrawFlatShaded(selectcomponent.mesh, Color.Lime);
                    }
                    if (sourcecomponent != null) {
                        DrawProxy3D(sourcecomponent.boundingBox, Color.Yellow, 1f);
                    }
                    if (targetcomponent != null) {
                        DrawProxy3D(targetcomponent.boundingBox, Color.RosyBrown, 1f);
                    }
                    if (componentGraph != null)
                        DrawComponentGraphFlat();
                }

                if (prevFitCircle != null) {
                    DrawPolygon_Transparent(prevFitCircle.plg, Color.Red, 1f);
                }
                if (currFitCircle != null) {
                    DrawPolygon_Transparent(currFitCircle.plg, Color.Lime, 1f);
                }
                if (tmp_circles != null) {
                    Gl.glPointSize(2f);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (Circle3D c in this.tmp_circles) {
                        Gl.glVertex3d(c.center.x, c.center.y, c.center.z);
                    }
                    Gl.glEnd();
                    Gl.glPointSize(1f);
                }
                if (samplepoints != null) {
                    DrawPoints(samplepoints, Color.Red);
                }
                #endregion
            }
            else {
                #region Render scene
                if (showOriginalComponents && currentComponentGraph != null) {
                    // The current graph's parts before simplification, as cut from its whole model.
                    foreach (MeshComponent mc in currentComponentGraph.meshComponents) {
                        if (!ShowSolidMesh)
                            DrawTransparent(mc.mesh, colorMall[mc.colorIdx]);
                        else
                            DrawFlatShaded(mc.mesh, colorMall[mc.colorIdx]);
                    }
                }
                else if (currgraph != null && showModel) {
					// colorid counts nodes, so colours follow node order and wrap around the
					// table; with 53 colours the 54th node reuses colour 0.
					int colorid=0;
                    bool processed = currGraphs2Process != null && currGraphs2Process.Contains(currgraph);
                    foreach (ComponentGraphNode node in currgraph.nodes){
						// Colours cycle by node order. Parts that touch the ground are drawn red
						// regardless of their cycle colour. The graphs that Get Graphs processes
						// show the colours given to their nodes, or to their clusters.
						Color meshColor = colorMall[colorid++%colorMall.Length];
                        // Later assignments override earlier ones: a processed graph's node colour
                        // or the ground-contact red replaces the cycle colour, the cluster colour
                        // replaces both, and the PA or SPA filter overrides all of them.
                        if (processed)
                            meshColor = node.color;
                        else if(node.meshComponent.isgroundcontact)
							meshColor = Color.Red;
                        if (ShowClusterColor)
                            meshColor = colorMall[node.clusterId % colorMall.Length];
                        // The nodes of the current PA or SPA keep their colours, the others are drawn uncoloured.
                        if ((ShowPA && currPA != null && !currPA.nodes.Contains(node))
                            || (ShowSPA && currSPA != null && !currSPA.nodes.Contains(node)))
                            meshColor = colorMall[DEFAULTCOLORINDEX];
                        // A node merged by simplification draws the parts it was merged from.
                        foreach (ComponentGraphNode leaf in node.GetLeafNodes()) {
                            if (!ShowSolidMesh) {
                                DrawTransparent(leaf.meshComponent.mesh, meshColor);
                            }
                            else {
                                DrawFlatShaded(leaf.meshComponent.mesh, meshColor);
                            }
                            if (showWireFrame)
                                DrawWireframe(leaf.meshComponent.mesh, Color.Green);
                            if (ShowCuboidComponent && leaf.cuboidMeshComponent != null)
                                DrawProxy_Transparent(leaf.cuboidMeshComponent.boundingBox, meshColor, 1f);
                        }
                    }
                    if (currgraph.contacts != null) {
                        foreach (Contact c in currgraph.contacts) {
                            // Every contact is drawn as a small lime sphere; the selected one is
                            // drawn again with a larger radius so the gold shows around it.
                            DrawSphere(c.pos, 0.015, Color.Lime);
                        }
                        if (selectedContact != null)
                            DrawSphere(selectedContact.pos, 0.023, Color.Gold);
                    }
                }
                // The final arrangement of the current graph (index gindex, as TEST saves it) and the mean arrangement.
                if (showFinalArrangement && finalConsistentArrangements != null) {
                    // gindex must be a valid index into finalConsistentArrangements whenever this
                    // flag is on.
                    foreach (ComponentGraphNode node in finalConsistentArrangements[gindex].nodes)
                        DrawProxy_Transparent(node.boundingBox, node.color, 1f);
                }
                if (showMeanArrangement && meanConsistentArrangement != null) {
                    foreach (PolyProxy proxy in meanConsistentArrangement)
                        DrawProxy_Transparent(proxy, Color.Black, 1f);
                }
                #endregion
            }

            // Drawn after either branch, so component proxies and selected components show
            // whichever scene is active.
            if (ShowComponentProxy && this.meshComponents!=null) {
                foreach (MeshComponent mc in meshComponents) {
                    DrawProxy_Transparent(mc.proxy, colorMall[mc.colorIdx], 1f);
                }
            }

            foreach (MeshComponent mc in selectedMeshComponents) {
                DrawFlatShaded(mc.mesh, Color.OrangeRed);
            }

            // The selection rectangle is shown only while the button is held in the modes that
            // select by rectangle on release.
            if ((currentMode == EnumOperationMode.ComponentGrouping 
                || currentMode == EnumOperationMode.SpecifyContacts
                || currentMode == EnumOperationMode.FitCircle3D)
                && isMouseDown) 
                DrawSelectionRect();

            DrawGroundGrid();
            DrawObjectStrokes();
            if (points != null) DrawPoints(points, pointsoclor);
            // Over the scene: the VisGraph while its navigation is on.
            if (currentMode == EnumOperationMode.VisGraphNodeNavigation && visgraph != null)
                DrawVisualizationGraph(visgraph);
            // Pops only when OnPaint pushed, keeping the modelview stack balanced between frames.
            if (!useGLOrthoProjection) Gl.glPopMatrix();

            // Double buffering: the finished frame becomes visible only here.
            SwapBuffers();

        }

        #endregion

        /// <summary>
        /// Builds glProjector while the modelview holds the same ball-and-view transformation
        /// OnPaint applies, so screen positions computed with it match the drawn image; in
        /// perspective mode the stack is restored afterwards.
        /// </summary>
        public void ObtainGLProjector() {
            if (!useGLOrthoProjection) {
                Gl.glPushMatrix();
                Matrix4d m = ball.GetMatrix() * currTransformation;
                Gl.glMultMatrixd(m.Transpose().ToArray());

                glProjector = new OpenGLProjector();

                Gl.glPopMatrix();
            }
            else {
                glProjector = new OpenGLProjector();
            }
        }

        /// <summary>
        /// Captures screenCapRect to a fixed JPEG file name.
        /// </summary>
        public void ScreenCaptureDefault() {
            ScreenCapture(this.screenCapRect, "d:\\\\cap1.jpg");
        }

        /// <summary>
        /// Renders the view, reads the pixels inside rect from the frame buffer as BGR bytes, flips
        /// them upright and saves them to the given file.
        /// </summary>
        public void ScreenCapture(Rectangle rect, String file) {
            int w = rect.Width;int h = rect.Height;
            // Width and height are rounded down to multiples of 4, for example 803 by 601 becomes
            // 800 by 600, so each row of 3-byte pixels fills a whole number of 4-byte words and
            // the tightly sized buffer matches the rows OpenGL packs with its default alignment.
            w -= w % 4;
            h -= h % 4;
            // The view is repainted before reading, so the buffer holds a current frame.
            this.Refresh();
            this.Refresh();
            byte[] pixels = new byte[w * h * 3];
            // The rectangle's origin is read in OpenGL window coordinates, measured from the
            // bottom-left corner.
            Gl.glReadPixels(rect.X, rect.Y, w, h, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, pixels);
            Image<Bgr, byte> targetframe = new Image<Bgr, byte>(w, h);
            targetframe.Bytes = pixels;
            // glReadPixels returns the bottom row first, so the image is flipped vertically before
            // saving.
            targetframe = targetframe.Flip(Emgu.CV.CvEnum.FLIP.VERTICAL);
            targetframe.Save(file);
            Program.OutputText("saved screen cap file to " + file,true);
        }
	}
}
