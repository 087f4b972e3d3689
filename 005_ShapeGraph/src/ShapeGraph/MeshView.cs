/*
 * Displays meshes and shape graphs in a Windows Forms OpenGL control with a mouse-driven trackball
 * view. Mouse handlers convert window coordinates to bottom-up OpenGL coordinates and, in viewing
 * mode, feed them to a trackball. On release, the trackball increment is folded into
 * currTransformation, which each paint combines with the live trackball matrix. OnPaint clears the
 * buffers and renders either the graph view or the 3D scene; each resets the projection through
 * InitMatrix before drawing components, proxies, graphs, selections, grid and points. Color and
 * material tables built at construction supply the per-component and per-node-type colors used by
 * the draw calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Tao.Platform.Windows;
using Tao.OpenGl;

using MyGeometry;

namespace ShapeGraph
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Shorter side of the control in pixels, set in OnSizeChanged. Middle-button pan positions
        /// are divided by it, so the pan gesture is measured in fractions of the view; for an 800 x
        /// 600 control it is 600.
        /// </summary>
        private double scaleRatio;

        /// <summary>
        /// Binds the Win32 call that turns glyphs of the font selected into a device context into a
        /// run of OpenGL bitmap display lists starting at listBase.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("opengl32")]
        public static extern bool wglUseFontBitmaps(IntPtr hDC, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]uint first, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]uint count, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]uint listBase);

        /// <summary>
        /// Binds GDI SelectObject, which selects an object into a device context and returns the
        /// one it replaced so that it can be restored.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("GDI32", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject([System.Runtime.InteropServices.In()] IntPtr hDC, [System.Runtime.InteropServices.In()] IntPtr font);

        /// <summary>
        /// Record being shown; assigning through the MeshRecord property swaps its stored view
        /// transformation in and out.
        /// </summary>
        MeshRecord meshRecord=null;
        private EnumOperationMode currentMode=EnumOperationMode.Viewing;

        //customize some color in this view
        public uint fontBase=0;
        /// <summary>
        /// DrawPoints() uses this size directly, while the per-point colored overload draws at this
        /// size plus 5.
        /// </summary>
        private float pointSize=4;                         //the size of point. 
        private Color pointColor=Color.Red;

        private Color lineColor=Color.Black;

        public int selectedFace = -1;
        public int gindex = 0;
        public int spaIndex = 0;
        public int paIndex = 0;
        public int votingIndex = 0;
        public int currVotingIndex = 0;
        
        /// <summary>
        /// X and Y are passed to glReadPixels, whose origin is the lower-left corner of the window.
        /// </summary>
        public Rectangle screenCapRect = new Rectangle(0, 0, 800, 600);

        public bool ShowSPA=false;
        public bool ShowPA = false;

        public bool ShowCuboidComponent = false;
        public bool ShowClusterColor = false;

        public bool ShowComponent = false;
        public bool showWireFrame = false;
        public bool ShowSolidMesh = false;

        public bool showOriginalComponents = false;
        public bool ShowComponentProxy = true;
        public bool fixselection = false;
        public bool proxyFitted=false;

        public ColorPalette colorpalette=null;

        /// <summary>
        /// Creates 128 bitmap display lists, one per character code 0 to 127, from a 10 pt bold
        /// Arial font, so character c is drawn by list fontBase plus c. The device context is
        /// borrowed from the paint event. The font is selected only while wglUseFontBitmaps runs,
        /// and the previous font is reselected before the context is released. A failed conversion
        /// throws after that cleanup.
        /// </summary>
        private void BuildFont(PaintEventArgs pe)
        {
            IntPtr hDC = pe.Graphics.GetHdc();
            IntPtr oldFont = IntPtr.Zero;
            Font font = new Font("Arial", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            // glGenLists reserves 128 consecutive list names and returns the first, which becomes
            // the base passed to wglUseFontBitmaps.
            fontBase = (uint)Gl.glGenLists(128);
            IntPtr hFont = font.ToHfont();
            oldFont = SelectObject(hDC, hFont);
            bool success = wglUseFontBitmaps(hDC, 0, 128, fontBase);
            SelectObject(hDC, oldFont);
            pe.Graphics.ReleaseHdc(hDC);
            if (!success)
                throw new Exception();
        }

        /// <summary>
        /// Builds colorMall with K entries. Every slot starts as a random color, then slots 0 to 13
        /// are overwritten with fixed colors and the DEFAULTCOLORINDEX slot with gray, so K must
        /// exceed 13 and DEFAULTCOLORINDEX. The finished table is pushed into colorpalette, which
        /// is created on the first call.
        /// </summary>
        public void InitialRandomColors(int K)
        {
            Random random = new Random();
            colorMall = new Color[K];
            for (int i = 0; i < K; i++)
                colorMall[i] = Color.FromArgb(random.Next(0,255), random.Next(0, 255), random.Next(0,255));

            Color color;
int idx=0;
            // R, G and B are reused in permuted order: slot 6 becomes (51,204,127), slot 8
            // (204,51,127) and slot 10 (204,63,51), since G/2 is integer division of 127.
            int R=51;
                    int G=127;
                    int B=204;
                    color = Color.FromArgb(117,107,177);
                colorMall[idx] = color;
                color=Color.FromArgb(153,255,204);colorMall[1+idx]=color;color=Color.FromArgb(255,255,153);
                colorMall[2+idx]=color;color=Color.FromArgb(255,153,153);colorMall[3+idx]=color;
                color=Color.FromArgb(102,178,255);colorMall[4+idx]=color;color=Color.FromArgb(255,128,0);colorMall[5+idx]=color;
        color=Color.FromArgb(R,B,G);colorMall[6+idx]=color;color=Color.FromArgb(255,51,51);colorMall[7+idx]=color;
        color=Color.FromArgb(B,R,G);colorMall[8+idx]=color;color=Color.FromArgb(152,78,163);colorMall[9+idx]=color;
        color=Color.FromArgb(B,G/2,R);colorMall[10+idx]=color;color=Color.FromArgb(44,178,249);colorMall[11+idx]=color;
        color=Color.FromArgb(181,181,232);colorMall[12+idx]=color;color=Color.FromArgb(255,127,0);colorMall[13+idx]=color;

            // Gray is written after the fixed colors, so if DEFAULTCOLORINDEX falls in 0 to 13 the
            // gray replaces that fixed color.
            color = Color.Gray;
            colorMall[DEFAULTCOLORINDEX]=color;

            //update colorpalette
            if (colorpalette == null)
                colorpalette = new ColorPalette(colorMall, this);
            colorpalette.SetColors(colorMall);
        }

        /// <summary>
        /// Derives one RGBA float material per color slot by scaling each 0 to 255 channel to 0 to
        /// 1 with alpha 1. It must therefore run after InitialRandomColors, with a K no larger than
        /// colorMall's length. For example, (255,128,0) becomes (1.0, 0.502, 0.0, 1.0); since i
        /// stays below K, i % K is always i.
        /// </summary>
        public void InitialRandomMaterials(int K)
        {
            Random random = new Random();
            materialMall = new float[K][];
            for (int i = 0; i < K; i++)
            {
                int m = (int)(i % K);
                materialMall[i] = new float[] {colorMall[m].R/255.0f,colorMall[m].G/255.0f,colorMall[m].B/255.0f,1.0f,};
            }
        }

        /// <summary>
        /// Each record keeps its own view. The outgoing record receives the current transformation
        /// before the swap, and the incoming record's saved transformation becomes current, so
        /// switching back restores the earlier camera. Setting null keeps the current
        /// transformation and just repaints.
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
                Refresh();
            }
        }

        /// <summary>
        /// Mode read by every mouse handler and by HighlightSelection; changing it does not
        /// repaint.
        /// </summary>
        public EnumOperationMode CurrentMode
        {
            get { return currentMode; }
            set { currentMode = value; }
        }


        //processing variables
        private Trackball ball = new Trackball(100, 100);
        /// <summary>
        /// Second trackball, kept in step with the view size in OnSizeChanged.
        /// </summary>
        private Trackball editball = new Trackball(100, 100);
        /// <summary>
        /// Latest mouse position in bottom-up coordinates, updated by every mouse handler.
        /// </summary>
        private Vector2d currMousePosition; 
        private Vector2d prevMousePosition;
        /// <summary>
        /// Position at button press; OnMouseUp compares it with the release position to skip a
        /// click that did not move.
        /// </summary>
        private Vector2d mouseDownPosition;
        private bool isMouseDown = false;

        public bool showModel=true;

        public bool showFinalArrangement = false;
        public bool showMeanArrangement = false;
        private double depthTolerance=-0.0001;

        /// <summary>
        /// Accumulated view transformation. Every render multiplies the live trackball matrix on
        /// its left, and OnMouseUp folds that matrix in when a drag ends.
        /// </summary>
        public Matrix4d currTransformation = Matrix4d.IdentityMatrix();


        private List<Vector3d> samplepoints = new List<Vector3d>();

        public List<MeshRecord> meshes = new List<MeshRecord>();


        // grid
        public bool drawmodel = false;
        private bool useGLOrthoProjection = false;
        OpenGLProjector glProjector = null;

        public bool drawGroundGrids = true;
        private int[] faceClusterIndex = null;
        public List< List<MeshComponent> > originalMeshComponents = null;
        public List<MeshComponent> metaComponents = null;
        public List<MeshComponent> meshComponents = null;
        public List<MeshComponent> selectedMeshComponents = new List<MeshComponent>();
        public List<MeshComponent> lastSelectedMeshComponents = new List<MeshComponent>();

        public int gridAxis = 1;
        
        /// <summary>
        /// Corners of a square in the y = 0 plane, spanning plus and minus gridWidth on x and z.
        /// </summary>
        private Vector3d grid_p0 = new Vector3d(-gridWidth, 0, gridWidth);
        private Vector3d grid_p1 = new Vector3d(gridWidth, 0, gridWidth);
        private Vector3d grid_p2 = new Vector3d(-gridWidth, 0, -gridWidth);
        private Vector3d grid_p3 = new Vector3d(gridWidth, 0, -gridWidth);
        private Vector3d bottomPoint = new Vector3d(0, 0, 0);

        public ModelGraph modelGraph=null;
        public bool drawModelGraph = true;
        public bool isGraphView = false;
        public bool showNodeTypeGroup = false;

        public GraphGroup graphGroup = new GraphGroup();
        public ModelGraph originalModelGraph = null;

        public bool showSelectedBoxVertex = false;
        public List<Vector3d> selectedboxVertices = new List<Vector3d>();
        public List<ModelGraphNode> selectedNodes = new List<ModelGraphNode>();

        public List<ModelGraph> modelGraphs = new List<ModelGraph>();
        public int modelType = -1;

        public List<MyGeometry.Vector3d> visContactPoints = new List<MyGeometry.Vector3d>();
        public int mcIdx = -1;

        public List<DualEdge> orderDEs = null;

        public List< List<ModelGraphEdge> > cutPairs = null;
        public List<ModelGraphEdge> cutSet = null;
        List<string> materialNames=null;
        List<string> nodeNames=null;

        public int selectedSGIndex = -1;

        public int iterationIndex = 0;

        public ModelGraph sourceGraph = null;
        public ModelGraph targetGraph = null;
        public int iterIdx = 0;

        private List<MeshComponent> selectedMCs = new List<MeshComponent>();
        private List<int> selectedFaceIdx = new List<int>();

        public int searchMODE = 1;

        public Mesh trackball = null;

        #region Constructor construct
        
        /// <summary>
        /// InitializeContexts must create the OpenGL context before InitOpenGL issues GL calls.
        /// Colors must exist before materials, since InitialRandomMaterials reads colorMall.
        /// Lookups into colorMall by colorIdx or nodeType must stay below 53.
        /// </summary>
        public MeshView()
        {
            InitializeComponent();
           
            AutoMakeCurrent = true;
            InitializeContexts();
            InitOpenGL();
            InitialRandomColors(53);
            InitialRandomMaterials(53);
        }
        #endregion
        
        /// <summary>
        /// initialize the compont of the control
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            
            ResumeLayout(false);
        }

        /// <summary>
        /// Keeps scaleRatio and both trackballs in step with the control size. A zero width or
        /// height returns early, so scaleRatio never becomes zero and the trackballs keep their
        /// last bounds.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Size s = Size;
            if(s.Width==0 || s.Height==0)
                return;
            
            if(s.Width > s.Height)
                scaleRatio = s.Height;
            else
                scaleRatio=s.Width;
            ball.SetBounds(s.Width*1.0f, s.Height*1.0f);
            editball.SetBounds(s.Width*1.0f, s.Height*1.0f);

            Refresh();
        }
        
        /// <summary>
        /// Makes this view the active one, records the press position and, in viewing mode, starts
        /// a trackball gesture chosen by the button: left rotates, middle pans, right scales.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown (e);
            Program.CurrentActiveView=this;
            // Y is flipped to OpenGL's bottom-up convention; with a 600-pixel-high control, a
            // click at e.Y = 100 becomes y = 500.
            currMousePosition = new Vector2d(e.X, Height - e.Y);
            mouseDownPosition = currMousePosition;
            isMouseDown = true;

            switch (currentMode)
            {
                // The pan start is divided by scaleRatio, and OnMouseMove divides the drag
                // positions the same way, so both ends of the pan share the same units.
                case EnumOperationMode.Viewing:
                    if(e.Button==MouseButtons.Left)
                    {
                        // rotate
                        ball.Click(currMousePosition, Trackball.MotionType.Rotation);
                    }
                    else if(e.Button==MouseButtons.Middle)
                    {
                        // translation
                        ball.Click(currMousePosition / scaleRatio, Trackball.MotionType.Pan);
                    }
                    else if(e.Button==MouseButtons.Right)
                    {
                        // zooming
                        ball.Click(currMousePosition, Trackball.MotionType.Scale);
                    }
                    break;

                case EnumOperationMode.Picking:
                    break;

                case EnumOperationMode.ComponentGrouping:
                    break;

                case EnumOperationMode.UpdateContact:
                    break;
                case EnumOperationMode.FitCircle3D:
                    break;
                case EnumOperationMode.SpecifyContacts:
                    break;
            }
        }

        /// <summary>
        /// Updates the tracked position on every move. In viewing mode it continues the trackball
        /// gesture only while a button is held, using the same pan scaling as OnMouseDown. Several
        /// other modes repaint on every move, so overlays such as the selection rectangle follow
        /// the cursor.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            currMousePosition = new Vector2d(e.X, Height - e.Y);

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    if(isMouseDown)
                    {
                        if (e.Button == MouseButtons.Left)
                        {
                            // rotate
                            ball.Drag(currMousePosition);
                        }
                        else if (e.Button == MouseButtons.Middle)
                        {
                            // translation
                            ball.Drag(currMousePosition / scaleRatio);
                        }
                        else if (e.Button == MouseButtons.Right)
                        {
                            // zooming
                            ball.Drag(currMousePosition);
                        }
                        Refresh();
                    }
                    break;

                case EnumOperationMode.SpecifyContacts:
                    
                    if(isMouseDown)
                    {
                        Refresh();
                    }
                    break;

                case EnumOperationMode.FitCircle3D:
                    Refresh();
                    break;

                case EnumOperationMode.ComponentGrouping:

                    Refresh();
                    break;

                case EnumOperationMode.AddEraseSlotPoints:

                    Refresh();
                    break;
                case EnumOperationMode.SelectCuboidMeshComponent:
                    Refresh();
                    break;
                case EnumOperationMode.UpdateContact:
                    Refresh();
                    break;
            }
        }

        /// <summary>
        /// isMouseDown is cleared before the switch, so the selection rectangle is no longer drawn
        /// on the following repaint.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            currMousePosition = new Vector2d(e.X, Height - e.Y);
            isMouseDown = false;

            switch (currentMode)
            {
                // A release at exactly the press position returns without calling ball.End or
                // repainting, so a plain click leaves currTransformation unchanged.
                case EnumOperationMode.Viewing:
                    // update
                    if (currMousePosition == mouseDownPosition)
                        return;
                    
                    // The trackball increment is premultiplied, matching the ball.GetMatrix() *
                    // currTransformation order used while rendering, so the view does not jump
                    // when the drag is committed. It is read before ball.End() is called.
                    Matrix4d inc=ball.GetMatrix();
                    currTransformation = inc * currTransformation;
                    ball.End();

                    Refresh();
                    break;

                case EnumOperationMode.Picking:
                    
                    Refresh();
                    break;

                // A left-button release finishes a rubber-band selection of components;
                // UpdateContact does the same for box vertices.
                case EnumOperationMode.ComponentGrouping:
                    if (e.Button == MouseButtons.Left)
                        SelectComponentsByRect();

                    Refresh();
                    break;

                case EnumOperationMode.AssignTouchingConstraint:
                    break;
                case EnumOperationMode.UpdateContact:
                    SelectBoxVertexByRect();
                    Refresh();
                    break;
                case EnumOperationMode.FitCircle3D:
                    break;
                case EnumOperationMode.SpecifyContacts:
                    break;
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }
        
        /// <summary>
        /// In the designer only the base paint runs, so no OpenGL calls are made there. Otherwise
        /// the buffers are cleared to white, and the graph view draws the graph (plus the scene
        /// when drawmodel is set) before a single buffer swap.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
            {
                base.OnPaint(e);
                return;
            }
            
            MakeCurrent();
            Gl.glClearColor(1, 1, 1, 0);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            if( isGraphView )
            {
                Render3dGraph();
                if (drawmodel)
                    Render3dScene();
                SwapBuffers();
            }
            else
            {
                Render3dScene();
                SwapBuffers();
            }
            
        }

        /// <summary>
        /// Uses the same perspective and view transformation as Render3dScene but draws only the
        /// model graph. The source and target graph views, when they hold a graph, draw it with
        /// matching; any other view uses DrawModelGraph3D(1).
        /// </summary>
        private void Render3dGraph()
        {
            InitMatrix();

            Matrix4d m = ball.GetMatrix() * currTransformation;

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();

            // glMultMatrixd reads 16 values in column-major order; the transpose puts the combined
            // Matrix4d into that layout.
            Gl.glMultMatrixd(m.Transpose().ToArray());
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);

            if (drawModelGraph )
            {
                if ((this == Program.GetFormMain().GetSourceGraphView() && modelGraph != null)|| 
                    (this == Program.GetFormMain().GetTargetGraphView() && modelGraph != null))
                {
                    DrawMatchedModelGraph();
                }
                else
                    DrawModelGraph3D(1);
            }


            Gl.glPopMatrix();
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Draws the model graph in a pixel-space overlay: gluOrtho2D with bottom = height and top
        /// = 0 puts the origin at the top-left, with y growing downward as in window coordinates.
        /// </summary>
        private void Render2dScene()
        {
            Gl.glPushMatrix();

            Gl.glViewport(0, 0, Size.Width, Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0.0f, Size.Width, Size.Height, 0.0f);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glPushMatrix();

            Gl.glColor3f(1, 1, 1);

            //modelgraph
            if( drawModelGraph )
                DrawModelGraph();
  
            Gl.glPopMatrix();

            Gl.glPopMatrix();
        }

        /// <summary>
        /// Draws the 3D scene in layers. A loaded mesh record draws its components, see-through
        /// unless ShowSolidMesh is set. Otherwise a model graph draws each node's mesh colored by
        /// nodeType, see-through in graph view and flat-shaded elsewhere. Bounding-box proxies, the
        /// model graph, selection highlights, selected box vertices, ground grid, sample points and
        /// the trackball mesh follow, each behind its own flag or null check.
        /// </summary>
        private void Render3dScene()
        {
            InitMatrix();

            Matrix4d m = ball.GetMatrix()*currTransformation;

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();

            Gl.glMultMatrixd(m.Transpose().ToArray());
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            
            // A mesh record takes priority; the graph's node meshes are drawn only when no mesh is
            // loaded.
            if (meshRecord != null && meshRecord.Mesh != null) // draw single mesh
            {

                if (meshComponents != null)
                {
                    foreach (MeshComponent mc in meshComponents)
                    {
                        if (!ShowSolidMesh)
                            DrawTransparent(mc.mesh, colorMall[mc.colorIdx]);
                        else
                         DrawFlatShaded(mc.mesh, colorMall[mc.colorIdx]);
                    }
                }
            }
            else if (modelGraph != null)// draw a graph
            {
                if (modelGraph.graphNodes != null)
                {
                    foreach (ModelGraphNode mn in modelGraph.graphNodes)
                    {
                        if( isGraphView )
                            DrawTransparent(mn.meshComponent.mesh, colorMall[mn.nodeType]);
                        else
                            DrawFlatShaded(mn.meshComponent.mesh, colorMall[mn.nodeType]);
                    }
                }
            }

            // Proxies are drawn whenever components exist, even when a graph rather than a mesh
            // record supplies the main geometry.
            if (ShowComponentProxy && meshComponents != null)
            {
                foreach (MeshComponent mc in meshComponents)
                {
                    DrawProxy_Transparent(mc.boundingBox, colorMall[mc.colorIdx], 1.0f);
                }
            }
            
            if (drawModelGraph )
            {
                if ( (this==Program.GetFormMain().GetSourceGraphView() && modelGraph!=null) || 
                    (this== Program.GetFormMain().GetTargetGraphView() && modelGraph!=null) )
                {
                    DrawMatchedModelGraph();
                }
                else
                    DrawModelGraph3D(0);
            }

            HighlightSelection();
            if (showSelectedBoxVertex)
                DrawPoints(selectedboxVertices, Color.Black);
            if (drawGroundGrids)
                DrawGroundGrid();

            if (samplepoints != null )
            {
                DrawPoints(samplepoints, Color.Red);
            }

            if (trackball != null)
                DrawFlatShaded(trackball, Color.Red);

            Gl.glPopMatrix();
            Gl.glPopMatrix();
        }
        
        /// <summary>
        /// Paints selected components flat in orange-red, then draws the rubber-band rectangle only
        /// in the rectangle-selection modes and only while a button is held.
        /// </summary>
        private void HighlightSelection()
        {
            foreach (MeshComponent mc in selectedMeshComponents)
            {
                DrawFlatShaded(mc.mesh, Color.OrangeRed);
            }

            if ((currentMode == EnumOperationMode.ComponentGrouping ||
                currentMode== EnumOperationMode.SpecifyContacts ||
                currentMode == EnumOperationMode.FitCircle3D ||
                currentMode==EnumOperationMode.UpdateContact) &&
                isMouseDown)
                DrawSelectionRect();
            

        }

        /// <summary>
        /// Builds a new OpenGLProjector. Without useGLOrthoProjection, the same
        /// trackball-times-current matrix used for rendering is multiplied onto the stack while the
        /// projector is constructed and popped afterwards, leaving the stack as it was. With it,
        /// the projector is built on the current matrices unchanged.
        /// </summary>
        public void ObtainGLProjector()
        {
            if (!useGLOrthoProjection)
            {
                Gl.glPushMatrix();

                Matrix4d m = ball.GetMatrix() * currTransformation;
                Gl.glMultMatrixd(m.Transpose().ToArray());
                glProjector = new OpenGLProjector();

                Gl.glPopMatrix();
            }
            else
            {
                glProjector = new OpenGLProjector();
            }
        }

        #region screencap

        public void ScreenCaptureDefault()
        {
            ScreenCapture(screenCapRect, "d:\\\\cap1.jpg");
        }

        /// <summary>
        /// Width and height are rounded down to multiples of 4. With the default pack alignment of
        /// 4, rows of 3 * width bytes then need no padding, so the buffer size is exact; an 802 x
        /// 601 rectangle reads 800 x 600 pixels into 800 * 600 * 3 bytes in BGR order.
        /// </summary>
        public void ScreenCapture(Rectangle rect, string file)
        {
            int ww=rect.Width;
            int hh=rect.Height;

            ww -= ww%4;
            hh-=hh%4;

            Refresh();
            Refresh();
            
            byte[] data=new byte[ww*hh*3];
            Gl.glReadPixels(rect.X, rect.Y, ww, hh, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, data);
            Program.OutputText("saved screen cap file to "+file, true);
        }
        #endregion



        /// <summary>
        /// Same-side test: p is inside when, for each edge, it lies on the same side as the
        /// triangle's opposite vertex. Points exactly on an edge count as inside because SameSide
        /// accepts a zero product.
        /// </summary>
        private bool PointInTriangle(Vector2d p, Vector2d a, Vector2d b, Vector2d c)
        {
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c) && SameSide(p, c, a, b))
                return true;
            else return false;
        }

        /// <summary>
        /// Lifts the 2D points to 3D and crosses edge a-b with the vectors from a to each point.
        /// The two crosses point the same way, giving a non-negative dot product, when both points
        /// are on the same side of the line. For example, with a = (0,0), b = (1,0), p1 = (0.5,1)
        /// and p2 = (0.2,2), both crosses agree and the test passes.
        /// </summary>
        private bool SameSide(Vector2d p1, Vector2d p2, Vector2d a, Vector2d b)
        {
            Vector3d ap1 = new Vector3d(a);
            Vector3d bp1 = new Vector3d(b);
            Vector3d p1p1 = new Vector3d(p1);
            Vector3d p2p2 = new Vector3d(p2);

            Vector3d cp1 = bp1 - ap1;
            Vector3d cp2 = cp1.Cross(p1p1 - ap1);
            Vector3d cp3 = cp1.Cross(p2p2 - ap1);

            if (cp2.Dot(cp3) >= 0)
                return true;
            else return false;
        }

        /// <summary>
        /// Sets one-time OpenGL state: depth testing, smoothing, default material and lights,
        /// linear fog parameters, and a unit orthographic projection that InitMatrix replaces on
        /// every render.
        /// </summary>
        private void InitOpenGL()
        {
            Gl.glClearColor(1, 1, 1, 0);
            Gl.glDisable(Gl.GL_DITHER);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            SetDefaultMaterial();
            // Lights are positioned after loading the identity because OpenGL transforms a light
            // position by the modelview matrix current at the call, which fixes these lights in
            // eye space.
            Gl.glLoadIdentity();
            SetDefaultLight();

            //fog
            float[] fogColor = new float[] { 0.3f, 0.3f, 0.4f, 1.0f };

            // Linear fog ramps from FOG_START 5 to FOG_END 25, and FOG_DENSITY only affects the
            // exponential modes. Fog takes effect only once GL_FOG is enabled.
            Gl.glFogi(Gl.GL_FOG_MODE, Gl.GL_LINEAR);

            Gl.glFogfv(Gl.GL_FOG_COLOR, fogColor);
            
            Gl.glFogf(Gl.GL_FOG_DENSITY, 0.35f);
            Gl.glHint(Gl.GL_FOG_HINT, Gl.GL_DONT_CARE);

            Gl.glFogf(Gl.GL_FOG_START, 5.0f);
            Gl.glFogf(Gl.GL_FOG_END, 25.0f);

            // The clear color ends black here, but OnPaint sets white before each clear.
            Gl.glClearColor(0, 0, 0, 0);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glOrtho(0, 1, 0, 1, -1, 1);
        }

        /// <summary>
        /// All three positions have w = 0, which OpenGL treats as directional lights: two from the
        /// upper right and upper left, one along the view axis. Each light reuses its diffuse color
        /// for specular.
        /// </summary>
        private void SetDefaultLight()
        {
            float[] position0 = {0.1f, 0.1f, -0.02f, 0};
            float[] position1 = {-0.1f, 0.1f, -0.02f, 0};
            float[] position2 = {0.0f, 0.0f, 0.1f, 0};

            float[] diffuseLight = {0.7f, 0.7f, 0.8f, 1};
            float[] diffuseLight1 = {0.8f, 0.7f, 0.7f, 1};
            float[] diffuseLight2 = { 1.0f, 1.0f, 1.0f, 1 };

            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, position0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, diffuseLight);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, diffuseLight);

            Gl.glEnable(Gl.GL_LIGHT1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, position1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, diffuseLight1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, diffuseLight1);

            Gl.glEnable(Gl.GL_LIGHT2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, position2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, diffuseLight2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_SPECULAR, diffuseLight2);
        }

        /// <summary>
        /// Shininess 120 lies within OpenGL's 0 to 128 range and gives a tight highlight; the same
        /// values apply to front and back faces.
        /// </summary>
        private void SetDefaultMaterial()
        {
            float[] ambient = { 0.1f, 0.1f, 0.1f, 1 };
            float[] diffuse = { 0.7f, 0.7f, 0.5f, 1 };
            float[] specular = { 1.0f, 1.0f, 1.0f, 1 };
            float[] shininess = { 120 };

            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, ambient);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, diffuse);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, specular);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, shininess);
        }

        /// <summary>
        /// Orthographic projection that keeps the aspect ratio: the shorter side spans -0.5 to 0.5
        /// and the longer side is stretched by the ratio. For 800 x 600, d = 800 / 600 * 0.5 ≈
        /// 0.667, so x runs from -0.667 to 0.667. Depth runs from -100 to 100, and the modelview is
        /// reset.
        /// </summary>
        private void InitMatrix_Ortho()
        {
            Size s = Size;
            double w = s.Width;
            double h = s.Height;

            Gl.glViewport(0, 0, s.Width, s.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            if (w > h)
            {
                double d = w / h * 0.5;
                Gl.glOrtho(-d, d, -0.5, 0.5, -100, 100);
            }
            else
            {
                double d = h / w * 0.5;
                Gl.glOrtho(-0.5, 0.5, -d, d, -100, 100);
            }

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }

        /// <summary>
        /// Resets both matrices for every 3D render. It sets a 60-degree vertical field of view
        /// with the window's aspect and clip planes at 0.01 and 100, and a camera at (0.3, 0.5, 2)
        /// looking at (0.3, 0, 0) with +y up. The render methods multiply the view transformation
        /// onto this.
        /// </summary>
        private void InitMatrix()
        {
            double w = Size.Width;
            double h = Size.Height;

            Gl.glViewport(0, 0, Size.Width, Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluPerspective(60, w / h, 0.01, 100);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Glu.gluLookAt(0.3, 0.5, 2, 0.3, 0, 0, 0, 1, 0);
        }

        /// <summary>
        /// Draws each point at 5 pixels in one color, then restores point size 1.
        /// </summary>
        private void DrawPoints(List<Vector3d> points,Color c)
        {
            Gl.glPointSize(5);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector3d v in points)
            {
                Gl.glVertex3d(v.x, v.y, v.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);
        }

        /// <summary>
        /// Reads the flat array as x, y, z triples, one point per three values.
        /// </summary>
        private void DrawPoints(double[] vpos, Color c)
        {
            Gl.glPointSize(5);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            for (int k = 0; k < vpos.Length; k += 3)
            {
                Gl.glVertex3d(vpos[k], vpos[k + 1], vpos[k + 2]);
            }
            Gl.glEnd();
            Gl.glPointSize(1);
        }

        /// <summary>
        /// Draws points with per-point colors from a parallel array of RGB doubles, three per
        /// point, so color must be at least as long as vpos. Both arrays are pinned with fixed
        /// while glDrawArrays reads them, so the garbage collector cannot move them mid-draw. The
        /// client states are turned off afterwards so later array draws do not pick up these
        /// pointers.
        /// </summary>
        private void DrawPoints(double[] vpos, double[] color)
        {
            MakeCurrent();
            Gl.glPointSize(pointSize+5);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

            unsafe
            {
                fixed (double* vposfp = vpos)
                {
                    fixed (double* colorfp = color)
                    {
                        Gl.glColorPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(colorfp));
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vposfp));
                        Gl.glDrawArrays(Gl.GL_POINTS, 0, vpos.Length / 3);
                    }
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
        }

        /// <summary>
        /// Draws every vertex of the current mesh record, so meshRecord and its Mesh must be
        /// non-null; VertexPos is read as x, y, z triples for VertexCount points.
        /// </summary>
        private void DrawPoints()
        {
            Mesh mesh=meshRecord.Mesh;
            
            MakeCurrent();
            Gl.glPointSize(pointSize);
            Color c = pointColor;
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);

            unsafe
            {
                fixed (double* vpos = mesh.VertexPos)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vpos));
                    Gl.glDrawArrays(Gl.GL_POINTS, 0, mesh.VertexCount);
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
        }
        
        /// <summary>
        /// Renders triangles as unlit outlines by switching polygon mode to lines and drawing the
        /// face index array, three indices per face. Culling and lighting are enabled again
        /// afterwards, whatever their earlier state.
        /// </summary>
        private void DrawWireframe(Mesh m, Color c)
        {
            if (m == null)
                return;

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            // Culling is off so back-facing triangles also show their edges.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(1);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            unsafe
            {
                fixed (double* vpos = m.VertexPos)
                {
                    fixed (int* face_index = m.FaceIndex)
                    {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vpos));
                        Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(face_index));
                    }
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
        }
    }
}
