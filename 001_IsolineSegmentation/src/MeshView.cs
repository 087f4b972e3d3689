/*
 * Hosts an OpenGL view that draws a mesh, cuboid mesh components, graphs, test points and sketch
 * strokes, and turns mouse input into actions chosen by the current operation mode. Mouse down,
 * move and up each switch on currentMode. In Viewing mode they drive a Trackball, whose drag
 * matrix is folded into currTransformation on release. In the cuboid modes they pass flipped
 * screen positions to a CuboidModeler and step the form through a mode sequence. OnPaint and
 * ObtainGLProjector both apply the product of the trackball matrix and currTransformation, so
 * picking and homographies use the same view as the drawn image. The constructor creates the GL
 * context before any GL work and then runs a fixed series of Load steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Emgu.CV;
using Emgu.CV.Structure;
using MyGeometry;
using Tao.OpenGl;
using Tao.Platform.Windows;
using CIGIO;

namespace IsolineSegmentation
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Record being shown; the MeshRecord setter swaps the view transformation in and out of
        /// it.
        /// </summary>
        private MeshRecord meshRecord;
        /// <summary>
        /// Selects which branch every mouse handler takes and which selection rectangle OnPaint
        /// draws.
        /// </summary>
        private EnumOperationMode currentMode;
        private Color pointColor = Color.Red;
        private Color lineColor = Color.Black;  
        private float pointSize = 4;
        /// <summary>
        /// Starts with 100 by 100 bounds; OnSizeChanged resets them to the control size before real
        /// use.
        /// </summary>
        private Trackball ball = new Trackball(100, 100);
        /// <summary>
        /// Mouse positions here use Height - e.Y, so the origin is bottom-left, which matches
        /// OpenGL window coordinates rather than WinForms ones.
        /// </summary>
        private Vector2d currMousePosition = new Vector2d();
        private Vector2d prevMousePosition = new Vector2d();
        private Vector2d mouseDownPosition = new Vector2d();
        public int selectedFace = -1;
        private double depthTolerance = -0.0001;
        /// <summary>
        /// Accumulated view transform; each finished Viewing drag multiplies the trackball matrix
        /// onto its left, and OnPaint draws with the in-progress ball matrix on the left of it.
        /// </summary>
        private Matrix4d currTransformation = Matrix4d.IdentityMatrix();
        /// <summary>
        /// Annotation stroke being drawn with the right button in Sketching mode; a new list is
        /// made on each right press, and the finished list is appended to allScreenAnnotatePoints
        /// on release.
        /// </summary>
        private List<Vector2d> screenAnnotatePoints = new List<Vector2d>();
        private List<List<Vector2d>> allScreenAnnotatePoints = new List<List<Vector2d>>();
        /// <summary>
        /// Left-button stroke in progress; replaced with a new list on each left press, so a stroke
        /// stored in allScreenStrokePoints on release is not extended by later drags.
        /// </summary>
        private List<Vector2d> screenStrokePoints = new List<Vector2d>();
        private List<List<Vector2d>> allScreenStrokePoints = new List<List<Vector2d>>();
        public List<MeshRecord> meshes = new List<MeshRecord>();
        private Color strokeColor = Color.Black;

        //for mesh components
        private List<MeshComponent> selectedMeshComponents = new List<MeshComponent>();
        /// <summary>
        /// Edge type passed to AddComponentEdge when a source and target component have both been
        /// clicked in AddRelationGraphEdge mode.
        /// </summary>
        public ComponentEdgeType componentTypeMode = ComponentEdgeType.Underneath;
        /// <summary>
        /// Index into synthesizedCuboidMeshComponents that OnPaint draws; it must be a valid index
        /// whenever that list is non-empty.
        /// </summary>
        public int _curr_mesh_displayindex = 0;

        //for cuboid
        private List<Vector3d> testPoints = new List<Vector3d>();
        private List<CuboidMeshComponent> cuboidMeshComponents = new List<CuboidMeshComponent>();
        private List<List<CuboidMeshComponent>> synthesizedCuboidMeshComponents = new List<List<CuboidMeshComponent>>();
        public int _nmeshes_to_display = 4;
        private List<string> synthesisTargetsFiles = new List<string>();
        public List<ComponentGraphNode> _nodesstatic = new List<ComponentGraphNode>();
        public List<CuboidMeshComponent> _cmcsstatic = new List<CuboidMeshComponent>();
        public List<ComponentGraphNode> _nodes2replace = new List<ComponentGraphNode>();
        /// <summary>
        /// Drawn in OnPaint only when non-null, with an optional green wireframe per component.
        /// </summary>
        public List<CuboidMeshComponent> _cmcsdynamic;
        /// <summary>
        /// original and replacer are drawn together, shifted 0.5 along z; original is the list that
        /// gates the block.
        /// </summary>
        private List<CuboidMeshComponent> original;
        private List<CuboidMeshComponent> replacer;
        public List<int[]> _perms = new List<int[]>();
        public List<int[]> _perms_triplets = new List<int[]>();
        public List<ComponentGraphNode> _currTriNodes;
        public List<SymmetryTriplet> _replaceableTriplets;
        public List<ComponentGraphNode> _currNodes2Replace;
        public Dictionary<ComponentGraphNode, ComponentGraphNode> _currNodesMap;
        public int _curr_replacenode_index = 0;
        public int _curr_perm_triplet_index = 0;
        public int _currPermIndex=0;
        public int _currTripletIndex=0;
        public int _currNodeIndex = 0;
        public bool usingAnnotateSketchOnly = false;
        public bool HideBox = false;

        public bool prepared = false;

         /// <summary>
         /// Static, so these lookup tables are shared by every MeshView instance.
         /// </summary>
         public static int[][] vocabulary;
        public static float[][] kmeanscntrs;
        public static Dictionary<string, int> objfile2vocindexlookupmap;
        public static Dictionary<int, string> index2imgfilelookupmap;

        /// <summary>
        /// Smaller side of the control in pixels; pan positions are divided by it, so a pan is
        /// measured in units of the shorter side.
        /// </summary>
        private double scaleRatio;
        /// <summary>
        /// True from mouse down to mouse up; Viewing drags only move the trackball while it is set,
        /// and OnPaint draws the selection rectangle only while it is set.
        /// </summary>
        private bool isMouseDown = false;
        /// <summary>
        /// When true, OnPaint skips every component, graph and point layer and still draws the
        /// object strokes.
        /// </summary>
        private bool showObjSketchOnly = false;
        public bool showWireFrame = false;

        //for vector drawing
        [System.Runtime.InteropServices.DllImport("opengl32")]
        public extern static bool wglUseFontBitmaps(IntPtr hDC, uint first, uint count, uint listBase);
        /// <summary>
        /// GDI call that selects a font into a device context and returns the one it replaces, so
        /// it can be put back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("GDI32.DLL")]
        public extern static IntPtr SelectObject([System.Runtime.InteropServices.In] IntPtr hDC, [System.Runtime.InteropServices.In]IntPtr font);
        /// <summary>
        /// Makes BuildFont run once, on the first paint.
        /// </summary>
        private bool initFont = false;
        /// <summary>
        /// First of 128 consecutive display list ids, one per character code 0 to 127.
        /// </summary>
        public uint fontBase;

        /// <summary>
        /// When false, the view matrix is pushed and multiplied onto the current modelview and
        /// popped afterwards; when true, it is loaded directly and replaces the modelview.
        /// </summary>
        private bool useGLOrthoProjection = false;

        /// <summary>
        /// Rebuilt by ObtainGLProjector before any projection so it reflects the current view.
        /// </summary>
        OpenGLProjector glProjector = null;

        //for component group operation
        private List<MeshComponent> meshComponents = null;
        /// <summary>
        /// Drawn in light pink over the synthesized components.
        /// </summary>
        private CuboidMeshComponent selectedCuboidComponent = null;
        public int gindex;

        //component graph operation
        private ComponentGraph componentGraph = null;
        /// <summary>
        /// Edge endpoints for AddRelationGraphEdge: selectcomponent follows the cursor, the first
        /// press copies it to sourcecomponent, a later press to targetcomponent, and mouse up adds
        /// the edge once both are set and then clears all three.
        /// </summary>
        private MeshComponent sourcecomponent = null;
        private MeshComponent targetcomponent = null;
        private MeshComponent selectcomponent = null;

        private List<ComponentEdgeType> referenceRelations;
        private List<CuboidMeshComponent> referenceCuboidComponents;
        private ComponentGraphNode targetComponentNode = null;
        private Vector3d referenceNormal;
        private List<Vector3d> referenceContactPoints = null;
        public static List<ComponentGraph> spatialgraphs;
        public static Dictionary<string, int> graphlookupmap;
        public static Dictionary<string, ComponentGraphNode> graphnodelookupmap;
        public static int[] topmatches = null;
        public ComponentGraph currgraph = null;

        /// <summary>
        /// Created in the constructor; every mouse handler still checks it for null before use.
        /// </summary>
        public CuboidModeler cuboidModeler = null;

        /// <summary>
        /// The GL context must exist before InitOpenGL issues GL calls, so AutoMakeCurrent and
        /// InitializeContexts come first; the modeler is then built with a reference back to this
        /// view, and the static data is loaded last.
        /// </summary>
        public MeshView()
        {
            InitializeComponent();
            
            this.AutoMakeCurrent = true;
            InitializeContexts();
            
            InitOpenGL();
            CreateModeler();

            LoadVocabulary();
            LoadKMeansCenters();
            LoadSpatialGraphs();
            LoadComponentSlots();
            LoadGroundContactSlots();
            LoadSymmetryTriplets();
            ComputeGraphNodeFunctionalities();
        }

        /// <summary>
        /// Only suspends and resumes layout; no child controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The modeler is given this view, so it can use the view's projection and refresh calls.
        /// </summary>
        private void CreateModeler()
        {
            cuboidModeler = new CuboidModeler(this);
          
        }//private void 

        /// <summary>
        /// Gets the device context from the paint Graphics, allocates 128 display lists, and fills
        /// lists fontBase to fontBase + 127 with bitmaps of 10 pt bold Arial for character codes 0
        /// to 127. The previous font is put back and the device context is released before the
        /// result is checked, so the Graphics is returned in every case. If wglUseFontBitmaps
        /// fails, a plain Exception propagates out of the first OnPaint.
        /// </summary>
        private void BuildFont( PaintEventArgs pe )  
        {            
            IntPtr currentHDC = pe.Graphics.GetHdc();
            IntPtr oldFont = IntPtr.Zero;

            Font pFont = new Font( "Arial", 10, FontStyle.Bold, GraphicsUnit.Point );
            fontBase = (uint)Gl.glGenLists( 128 );

            IntPtr hFont = pFont.ToHfont();
            oldFont = SelectObject( currentHDC, hFont );
            bool success = wglUseFontBitmaps( currentHDC, 0, 128, fontBase );
            SelectObject( currentHDC, oldFont );           

            pe.Graphics.ReleaseHdc( currentHDC );

            if ( !success )
            {
                throw new Exception();
            }
        }//private void

        /// <summary>
        /// Refreshes the projector for the current view and then recomputes the homography of the
        /// quad the modeler reports as selected. OnMouseDown calls it in CuboidTool mode before
        /// anchoring the first rectangle corner.
        /// </summary>
        public void UpdateCurrQuadHomoMatrix(  )
        {
            if ( cuboidModeler == null )
            {
                return;
            }

            ObtainGLProjector();
            
            Polygon selectedFace = cuboidModeler.GetSelectedQuad();

            FindFaceHomoMatrix( selectedFace ); 
        }//public void 

        /// <summary>
        /// Recomputes the homography of every quad the modeler holds; FindFaceHomoMatrix refreshes
        /// the projector once per face.
        /// </summary>
        public void UpdateAllQuadsHomoMatrix( )
        {
            if ( cuboidModeler == null )
            {
                return;
            }

            List<Polygon> faces = cuboidModeler.GetAllQuads();

           foreach ( Polygon selectedFace2 in faces )
            {
                FindFaceHomoMatrix( selectedFace2 ); 
            }
        }//public void 

        /// <summary>
        /// Builds one point pair per face vertex: its screen position from the projector, and its
        /// 2D coordinate in the face's local frame. The homography from those pairs is stored in
        /// face.H and maps screen positions to positions in the face plane. A quad gives four
        /// pairs, the fewest a homography needs. The local frame is computed only if the face does
        /// not have one yet.
        /// </summary>
        public void FindFaceHomoMatrix( Polygon face )
        {
            ObtainGLProjector();
            OpenGLProjector p = glProjector;

            if ( face.localframe == null )
            {
                face.ComputeLocalFrame();
            }
            // pointsFrom and pointsTo share this count and index, so entry i of each comes from
            // the same vertex.
            int cnt = face.points3.Count;
            Vector2d[] pointsFrom = new Vector2d[ cnt ];
            Vector2d[] pointsTo = new Vector2d[ cnt ];
            for ( int p_i = 0; p_i < cnt; p_i++ )
            {
                pointsFrom[ p_i ] = p.Project( face.points3[ p_i ].pos ).ToVector2d();
                pointsTo[ p_i ] = face.localframe.GetPointLocalCoord( face.points3[ p_i ].pos ).ToVector2d();
            }

            face.H = HelperFunction.ComputeHomographyMatrixCV( pointsFrom, pointsTo );
        }

        /// <summary>
        /// Picks the quad whose projected center is closest to the mouse, but only centers closer
        /// than 200 pixels count. For example, with centers at 50 and 250 pixels the first is
        /// chosen, and if every center is 200 or more away, null is passed to the modeler. The
        /// result is always sent to SetSelectedFace, even when it is null.
        /// </summary>
        public void SelectCuboidFace( Vector2d mousepos )
        {
            if ( cuboidModeler == null )
            {
                return;
            }

            List<Polygon> quads = cuboidModeler.GetAllQuads();

            ObtainGLProjector();
            double min = double.MaxValue;
            Polygon selectedFace = null;
            foreach ( Polygon face in quads )
            {
                Vector2d faceproj = glProjector.Project( face.center.pos ).ToVector2d();
                double dist = ( faceproj - mousepos ).Length();
                if ( min > dist && dist < 200 )
                {
                    min = dist;
                    selectedFace = face;
                }
            }

            cuboidModeler.SetSelectedFace( selectedFace );
        }


        #region Properties of the viewer

        /// <summary>
        /// Setting a record first stores the live view transform into the outgoing record and then
        /// loads the incoming record's transform, so each record keeps its own camera. Setting null
        /// keeps currTransformation as it is, and every set repaints.
        /// </summary>
        public MeshRecord MeshRecord
        {
            get { return meshRecord; }
            set
            {
                if ( meshRecord != null )
                {
                    meshRecord.CurrentTransformation = currTransformation;
                }

                meshRecord = value;

                if ( meshRecord != null )
                {
                    currTransformation = meshRecord.CurrentTransformation;
                }
                
                Refresh();
            }
        }//public MeshRecord MeshRecord

        /// <summary>
        /// Plain accessor; OnMouseDown and OnMouseUp change the mode through the main form's
        /// SetMode rather than setting this field.
        /// </summary>
        public EnumOperationMode CurrentMode
        {
            get 
            {
                return currentMode;
            }
            set
            {
                currentMode = value;
            }
        }

        #endregion

        #region Event raised by users

        /// <summary>
        /// A zero width or height returns early, which leaves scaleRatio and the trackball bounds
        /// as they were and keeps scaleRatio from becoming 0 for pan division. For an 800 by 600
        /// control, scaleRatio becomes 600.
        /// </summary>
        protected override void OnSizeChanged( EventArgs e )
        {
            base.OnSizeChanged( e );

            Size size = this.Size;
            
            if ( size.Width == 0 || size.Height == 0 )
            {
                return;
            }

            scaleRatio = size.Width > size.Height ? size.Height : size.Width;
           
            ball.SetBounds( size.Width * 1.0, size.Height * 1.0 );
           Refresh();
        }//protected override void

        /// <summary>
        /// Makes this the active view and shows its record in the tab and property grid, then
        /// stores the press in flipped coordinates and sets isMouseDown. The rest depends on the
        /// mode. Viewing starts a trackball rotate, pan or scale by button. Sketching starts a new
        /// stroke or annotation. CuboidTool anchors the first rectangle corner. CuboidExtruding
        /// commits the cuboid and returns to Viewing. The translation modes create a reference
        /// face. AddRelationGraphEdge fills the source and then the target slot.
        /// </summary>
        protected override void OnMouseDown( MouseEventArgs e )
        {
            base.OnMouseDown( e );

            Program.CurrentActiveView = this;
            Program.SetTabObject( this.MeshRecord );
            if ( meshRecord != null )
            {
                Program.SetPropertyGridObject( meshRecord );
            }

            currMousePosition = new Vector2d( e.X, this.Height - e.Y );
            mouseDownPosition = currMousePosition;
            isMouseDown = true;
            switch ( currentMode )
            {
                case EnumOperationMode.Viewing:
                    switch ( e.Button )
                    {
                        case MouseButtons.Left:
                            ball.Click( currMousePosition, Trackball.MotionType.Rotation );
                            break;
                        case MouseButtons.Middle:
                            // Pan is given the position divided by scaleRatio, while rotation and
                            // scale use raw pixels; OnMouseMove divides the same way, so Click and
                            // Drag work in matching units.
                            ball.Click( currMousePosition / scaleRatio, Trackball.MotionType.Pan );
                            break;
                        case MouseButtons.Right:
                            ball.Click( currMousePosition, Trackball.MotionType.Scale );
                            break;
                    }
                    break;

                case EnumOperationMode.Sketching:

                    if ( e.Button == MouseButtons.Left )
                    {
                        screenStrokePoints = new List<Vector2d>();
                        screenStrokePoints.Add( currMousePosition );

                        // prevMousePosition is the last recorded stroke point; OnMouseMove
                        // compares against it to thin the stroke.
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;

                       
                    }//if ( e.Button == MouseButtons.Left ) 
                    else if ( e.Button == MouseButtons.Right )
                    {
                        screenAnnotatePoints = new List<Vector2d>();
                        screenAnnotatePoints.Add( currMousePosition );

                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;

                        Refresh();
                    }

                    break;
                case EnumOperationMode.CuboidTool:
                    if ( cuboidModeler != null )
                    {
                        // The selected quad's homography is brought up to date with the current
                        // view before the first corner is anchored, so the press is mapped through
                        // that view.
                        UpdateCurrQuadHomoMatrix();
                        cuboidModeler.AnchorRectPoint1( mouseDownPosition, currTransformation );
                        Refresh();
                    }
                    break;

                case EnumOperationMode.CuboidExtruding:
                    if ( cuboidModeler != null )
                    {
                        // A press in extruding mode ends the CuboidTool sequence: it keeps the
                        // extruded cuboid and switches to Viewing.
                        cuboidModeler.AddCuboid();

                        Program.GetFormMain().SetMode( EnumOperationMode.Viewing );
                        Refresh();
                    }
                    break;

                case EnumOperationMode.CuboidTranslation:
                case EnumOperationMode.CuboidFaceTranslation:
                    if ( cuboidModeler != null )
                    {
                        cuboidModeler.CreateReferenceFace();
                        Refresh();

                    }
                    break;

                case EnumOperationMode.ComponentGrouping:
                    if ( e.Button == MouseButtons.Right )
                    {
                        this.ContextMenuStrip = Program.GetFormMain().GetContextMenuStrip();
                        this.ContextMenuStrip.Show();
                    }
                    break;
                case EnumOperationMode.AddRelationGraphEdge:
                    // The first press after a reset copies the hovered component to source; later
                    // presses overwrite target until mouse up adds the edge.
                    if ( sourcecomponent == null )
                    {
                        sourcecomponent = selectcomponent;
                    }
                    else
                    {
                        targetcomponent = selectcomponent;
                    }
                    Refresh();
                    break;

            }
        }//protected override void 

        /// <summary>
        /// Tracks the cursor in flipped coordinates and updates the action for the current mode.
        /// Viewing drags the trackball only while the button is down. CuboidTool moves the second
        /// rectangle corner during a drag. Selection and the translation modes pick the nearest
        /// face on hover, and the translation modes move the cuboid or face while dragging.
        /// CuboidExtruding extrudes from every move with no button needed. AddRelationGraphEdge
        /// updates the hovered component.
        /// </summary>
        protected override void OnMouseMove( MouseEventArgs e )
        {
            base.OnMouseMove( e );
            currMousePosition = new Vector2d( e.X, this.Height - e.Y );

            switch ( currentMode )
            {
                case EnumOperationMode.Viewing:
                    {

                        if ( isMouseDown )
                        {
                            switch ( e.Button )
                            {
                                case MouseButtons.Left:
                                    ball.Drag( currMousePosition );
                                    break;
                                case MouseButtons.Middle:
                                    ball.Drag( currMousePosition / scaleRatio );
                                    break;
                                case MouseButtons.Right:
                                    ball.Drag( currMousePosition );
                                    break;
                            }
                            Refresh();
                        }//if ( isMouseDown )
                    }
                    break;
                case EnumOperationMode.CuboidTool:

                    if ( isMouseDown && cuboidModeler != null )
                    {
                        cuboidModeler.AnchorRectPoint2( currMousePosition, currTransformation );
                        Refresh();
                    }
                    break;

                case EnumOperationMode.Selection:
                    if ( cuboidModeler != null )
                    {
                        SelectCuboidFace( currMousePosition );
                        Refresh();
                    }
                    break;

                case EnumOperationMode.CuboidExtruding:
                    if ( cuboidModeler != null )
                    {
                        cuboidModeler.ExtrudeCuboid( currMousePosition );
                        Refresh();
                    }
                    break;

                case EnumOperationMode.CuboidTranslation:
                    if ( cuboidModeler != null )
                    {
                        if ( isMouseDown )
                        {
                            cuboidModeler.TranslateCuboid( currMousePosition );
                        }
                        else
                        {
                            SelectCuboidFace( currMousePosition );
                        }
                        Refresh();
                    }
                    break;

                case EnumOperationMode.CuboidFaceTranslation:
                    if ( cuboidModeler != null )
                    {
                        if ( isMouseDown )
                        {
                            cuboidModeler.TranslateCuboidFace( currMousePosition );
                        }
                        else
                        {
                            SelectCuboidFace( currMousePosition );
                        }

                        Refresh();
                    }

                    break;

                case EnumOperationMode.Sketching:

                    if ( e.Button == MouseButtons.Left )
                    {

                    
                        // A point is added only once the cursor is more than one pixel from the
                        // last recorded point, which thins the stroke. The view still repaints on
                        // every move.
                        Vector2d dir = currMousePosition - prevMousePosition;
                        if (dir.Length() > 1)
                        {
                            screenStrokePoints.Add(currMousePosition);

                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }

                        Refresh();
                    }//if ( e.Button == MouseButtons.Left ) 
                    else if ( e.Button == MouseButtons.Right )
                    {
                        if ((currMousePosition - prevMousePosition).Length() > 1)
                        {
                            screenAnnotatePoints.Add( currMousePosition );

                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }

                        Refresh();
                    }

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
                case EnumOperationMode.AddRelationGraphEdge:
                    selectcomponent = SelectComponentsByPoint( currMousePosition );
                    Refresh();
                    break;
            }
        }//protected override void 

        /// <summary>
        /// Clears isMouseDown and finishes the action for the current mode. In Viewing, a release
        /// at the exact press position changes nothing and skips the repaint. Otherwise the drag
        /// matrix is multiplied onto the left of currTransformation before ball.End, the same
        /// product OnPaint draws during the drag.
        /// </summary>
        protected override void OnMouseUp( MouseEventArgs e )
        {
            base.OnMouseUp( e );

            currMousePosition = new Vector2d( e.X, this.Height - e.Y );
            isMouseDown = false;

            switch ( currentMode )
            {
                case EnumOperationMode.Viewing:                   
                    if ( currMousePosition == mouseDownPosition )
                    {
                        return;
                    }
                    Matrix4d mat = ball.GetMatrix();
                    currTransformation = mat * currTransformation;
                    ball.End();
                    Refresh();
                   
                    break;
                case EnumOperationMode.Selection:
                    // Releasing in Selection mode hands control to CuboidTool, so the next press
                    // anchors a rectangle.
                    Program.GetFormMain().SetMode( EnumOperationMode.CuboidTool );
                    Refresh();

                    break;
                case EnumOperationMode.CuboidTool:
                    if ( cuboidModeler != null )
                    {
                         // After the rectangle drag, a reference face is made from it and the mode
                         // moves to CuboidExtruding; the next moves extrude it, and the next press
                         // commits it.
                         cuboidModeler.CreateReferenceFace();
                         Program.GetFormMain().SetMode( EnumOperationMode.CuboidExtruding);
                      
                    }
                    Refresh();                    
                    break;

                case EnumOperationMode.CuboidTranslation:
                    if ( cuboidModeler != null )
                    {
                        // Commits the dragged translation; the cuboid follows the mouse only
                        // between press and release.
                        cuboidModeler.CuboidTranslateUpdate();
                        Refresh();
                    }
                    break;

                case EnumOperationMode.CuboidFaceTranslation:
                    if ( cuboidModeler != null )
                    {
                        cuboidModeler.FaceTranslateUpdate();
                        Refresh();
                    }
                    break;

                case EnumOperationMode.Picking:
                    Refresh();
                    break;

                case EnumOperationMode.Sketching:
                    if ( e.Button == MouseButtons.Left )
                    {
                        // need to add  that stroke to strokes.
                        allScreenStrokePoints.Add( screenStrokePoints );
                        Refresh();
                    }
                    else if ( e.Button == MouseButtons.Right )
                    {
                        allScreenAnnotatePoints.Add( screenAnnotatePoints );
                        Refresh();
                    }
                    break;
                case EnumOperationMode.ComponentGrouping:
                    if ( e.Button == MouseButtons.Left )
                    {
                        SelectComponentsByRect();
                    }
                    Refresh();
                    break;
                case EnumOperationMode.SelectCuboidMeshComponent:
                    Refresh();
                    break;
                case EnumOperationMode.AddEraseSlotPoints:
                    // Left button selects a cuboid component inside the rectangle, middle removes
                    // slot points inside it, and right adds slot points.
                    if ( e.Button == MouseButtons.Left )
                    {
                        SelectCuboidComponnetByRect();
                    }
                    else if ( e.Button == MouseButtons.Middle )
                    {
                        RemoveSlotPointsByRect();
                    }
                    else if ( e.Button == MouseButtons.Right )
                    {
                        AddSlotPointsByRect();
                    }
                    Refresh();
                    break;
                case EnumOperationMode.AddRelationGraphEdge:
                    if ( sourcecomponent!=null && targetcomponent!=null )
                    {
                        // The edge is added by component index with the current componentTypeMode,
                        // and all three selections are cleared so the next press starts a new
                        // edge.
                        AddComponentEdge( sourcecomponent.index , targetcomponent.index, componentTypeMode );

                        sourcecomponent = null;
                        targetcomponent = null;
                        selectcomponent = null;
                    }
                    Refresh();
                    break;
            }
        }//protected override void 

        /// <summary>
        /// In CuboidTool mode a double click switches the modeler to sketch2model suggestions and
        /// runs sketch retrieval; other modes only pass the event to the base class.
        /// </summary>
        protected override void OnMouseDoubleClick( MouseEventArgs e )
        {
            switch ( currentMode )
            {              
                case EnumOperationMode.CuboidTool:
                     if ( cuboidModeler!=null ) 
                     {
                         cuboidModeler.suggestmode = CuboidModeler.SuggestionMode.sketch2model;
                         cuboidModeler.DoSketchRetrieval();
                     }
                     Refresh();
                     break;
                  
            }
           
            base.OnMouseDoubleClick( e );

        }

        /// <summary>
        /// Builds the font on the first paint, even in design mode, which then defers to the base
        /// painter. Otherwise it makes the context current, sets up the matrices, clears to white
        /// and applies the view transform. It then draws in this order: the mesh with its boxes and
        /// graph, the selection rectangle, the component layers and test points, the original and
        /// replacer pairs, the reference contact points, annotations and object strokes. Finally it
        /// pops the view matrix and swaps buffers.
        /// </summary>
        protected override void OnPaint( PaintEventArgs e )
        {
            if ( !initFont )
            {
                BuildFont( e );
                initFont = true;
            }
            

            if ( this.DesignMode )
            {
                base.OnPaint( e );
                return;
            }
            this.MakeCurrent();            

            InitMatrix();

           
            //process of draw
            Matrix4d transformation = ball.GetMatrix() * currTransformation;

            Gl.glClearColor( 1.0f, 1.0f, 1.0f, 0 );
            Gl.glClear( Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT );
            Gl.glMatrixMode( Gl.GL_MODELVIEW );

            if ( !useGLOrthoProjection )
            {
                Gl.glPushMatrix();

                MyGeometry.Matrix4d mat = ball.GetMatrix() * currTransformation;
                // The matrix is transposed before being handed to glMultMatrixd, which reads 16
                // values in column-major order.
                Gl.glMultMatrixd( mat.Transpose().ToArray() );
            }
            else
            {
                Gl.glLoadMatrixd( transformation.Transpose().ToArray() );
            }

            
            // Polygon offset for filled faces is enabled so that lines and points drawn over the
            // same surfaces are not hidden by depth fighting.
            Gl.glEnable( Gl.GL_POLYGON_OFFSET_FILL );

            //---------------------------------------
            if ( meshRecord != null && meshRecord.Mesh != null )
            {
                DrawTransparent( meshRecord.Mesh, Color.Gray );
               
                if ( meshComponents != null )
                {
                    DrawMeshComponentsBoxes();
                }

                if ( componentGraph != null )
                {
                    DrawComponentGraphFlat();
                }
                
            }

            //draw selection rectangle
            if ( isMouseDown )
            {
                // The rectangle shows only while a button is held and only in the three
                // rectangle-selection modes.
                if ( currentMode == EnumOperationMode.ComponentGrouping || currentMode == EnumOperationMode.SelectCuboidMeshComponent || currentMode == EnumOperationMode.AddEraseSlotPoints ) 
                {
                    DrawSelectionRect();
                }
            }
            if ( !showObjSketchOnly )
            {

                if ( cuboidMeshComponents != null )
                {
                    foreach ( CuboidMeshComponent cmc in cuboidMeshComponents )
                    {
                        DrawTransparent( cmc.mesh, Color.Gray );
                        if ( !HideBox )
                        {
                            DrawCuboid3D( cmc.boundingBox, Color.CornflowerBlue, 1 );
                        }                        
                    }
                }

                if ( _cmcsdynamic != null )
                {
                    foreach ( CuboidMeshComponent cmc in _cmcsdynamic )
                    {
                        if ( showWireFrame )
                        {
                            DrawWireframe( cmc.mesh, Color.Green );
                        }
                        DrawTransparent( cmc.mesh, Color.Gray );
                    }

                    {
                        int index = 0;
                        foreach ( Vector3d testPoint in testPoints )
                        {
                            Color c = Color.Red;
                            // The index is tested before it is incremented, so even-numbered
                            // points are blue and odd-numbered ones red.
                            if ( index++ % 2 == 0 )
                            {
                                c = Color.Blue;
                            }
                            DrawUserPoint( testPoint, c, 20 );
                        }

                        Gl.glLineWidth( 1 );
                        Gl.glBegin( Gl.GL_LINES );
                        for ( int i = 0; i < testPoints.Count - 1; i += 2 )
                        {
                            Vector3d v1 = testPoints[ i ];
                            Vector3d v2 = testPoints[ i + 1 ];
                            Gl.glVertex3d( v1.x, v1.y, v1.z );
                            Gl.glVertex3d( v2.x, v2.y, v2.z );
                        }
                        Gl.glEnd();
                    }

                }

                if ( synthesizedCuboidMeshComponents.Count > 0 )
                {


                        int currIndex = _curr_mesh_displayindex;
                        List<CuboidMeshComponent> cmcs = synthesizedCuboidMeshComponents[currIndex];
                        // ctr counts slots across all components of the shown set, so slot colors
                        // cycle through the first 50 colorMall entries without restarting per
                        // component.
                        int ctr = 0;
                        foreach ( CuboidMeshComponent cmc in cmcs )
                        {
                            if ( showWireFrame )
                            {
                                DrawWireframe( cmc.mesh, Color.Green );
                            }

                            DrawTransparent( cmc.mesh, Color.Gray);
                           foreach ( Slot slot in cmc.node.contactSlots )
                            {
                                DrawUserPoints( slot.contactPoints, CuboidModeler.colorMall[ctr % 50], 5 );
                                DrawUserPoint( slot.center, Color.Red, 20 );
                                ctr++;
                            }
                        }

                        if ( selectedCuboidComponent != null )
                        {
                            DrawTransparent( selectedCuboidComponent.mesh, Color.LightPink );
                        }

                        if ( currgraph != null )
                        {
                            DrawGraph( currgraph );
                        }

                        {
                            int index = 0;
                            foreach ( Vector3d testPoint in testPoints )
                            {
                                Color c = Color.Red;
                                if ( index++ % 2 == 0 )
                                {
                                    c = Color.Blue;
                                }
                                DrawUserPoint( testPoint, c, 20 );
                            }

                            Gl.glLineWidth( 1 );
                            Gl.glBegin( Gl.GL_LINES );
                            for ( int i = 0; i < testPoints.Count - 1; i += 2 )
                            {
                                Vector3d v1 = testPoints[ i ];
                                Vector3d v2 = testPoints[ i + 1 ];
                                Gl.glVertex3d( v1.x, v1.y, v1.z );
                                Gl.glVertex3d( v2.x, v2.y, v2.z );
                            }
                            Gl.glEnd();
                        }

                }

                        if ( original != null )
                        {
                            if ( original != null && original.Count > 0 )
                            {


                                // Shifts this comparison layer 0.5 along z; the matching -0.5
                                // translate afterwards returns the modelview to its previous state
                                // for the layers drawn later.
                                Gl.glTranslated( 0, 0, 0.5 );
                                int ctr2 = 0;
                                foreach ( CuboidMeshComponent o in original )
                                {
                                    DrawTransparent( o.mesh, Color.Blue );
                                    foreach ( Slot slot in o.node.contactSlots )
                                    {
                                        DrawUserPoint( slot.center, Color.Green, 20 );

                                    }
                                    ctr2++;
                                }
                            }

                            if ( replacer != null && replacer.Count > 0 )
                            {
                                int ctr2 = 0;
                                foreach ( CuboidMeshComponent r in replacer )
                                {
                                    DrawTransparent( r.mesh, Color.Yellow );
                                    foreach ( Slot slot in r.node.contactSlots )
                                    {
                                        DrawUserPoint( slot.center, Color.Purple, 20 );

                                    }
                                    ctr2++;
                                }
                            }

                            Gl.glTranslated( 0, 0, -0.5 );

                        }

                        if ( referenceContactPoints != null )
                        {
                            foreach ( Vector3d p in referenceContactPoints )
                            {
                                DrawUserPoint( p, Color.Lime, 20 );
                            }
                        }

                        DrawAnnotateStrokes();
            }

            DrawObjectStrokes();


            if ( !useGLOrthoProjection )
            {
                Gl.glPopMatrix();
            }

            // Drawing goes to the back buffer, and nothing appears until this swap.
            this.SwapBuffers();
        }//protected override void OnPaint( PaintEventArgs e )

        /// <summary>
        /// Applies the same view matrix OnPaint uses, creates the projector while that matrix is on
        /// the stack so it sees the drawn view, and pops it again so the GL matrix stack is
        /// unchanged. In the ortho path the projector is built from whatever matrices are current.
        /// </summary>
        public void ObtainGLProjector()
        {
            if ( !useGLOrthoProjection )
            {
                Gl.glPushMatrix();
                Matrix4d mat = ball.GetMatrix() * currTransformation;
                Gl.glMultMatrixd( mat.Transpose().ToArray() );

                glProjector = new OpenGLProjector();

                Gl.glPopMatrix();
            }
            else
            {
                glProjector = new OpenGLProjector();
            }
        }

        #endregion

        /// <summary>
        /// Switches the modeler to cuboids2model suggestions, clears old ones, then tries
        /// suggestion indices 0 to 3. Each success is repainted, read back from the framebuffer,
        /// flipped vertically because GL rows run bottom-up, and added as a bitmap. Failed indices
        /// add nothing, so fewer than four images can come back, and null is returned when there is
        /// no modeler.
        /// </summary>
        public List<Image> MakeSuggestionThumbnails()
        {
            if ( cuboidModeler == null )
            {
                return null;
            }

            cuboidModeler.suggestmode = CuboidModeler.SuggestionMode.cuboids2model;

            cuboidModeler.ClearAllSuggestions();

            int width = Size.Width;
            int height = Size.Height;

            // Width and height are trimmed to multiples of 4 so that each BGR row of width * 3
            // bytes meets glReadPixels' default 4-byte row alignment and fits the buffer exactly.
            // For example, 803 by 600 becomes 800 by 600 with a 1,440,000-byte buffer.
            width -= width % 4;
            height -= height % 4;
            List<Image> thumbnails = new List<Image>();

            int picNum = 4;
            for ( int p_i = 0; p_i < picNum; p_i++ )
            {
                if ( MakeSuggestion( p_i ) )
                {
                    Refresh();
                    Refresh();
                    byte[] bytes = new byte[ width * height * 3 ];

                    Emgu.CV.Image<Bgr, Byte> snapShot = new Emgu.CV.Image<Bgr, Byte>( width, height );
                  
                    // Reads the frame as BGR into a buffer that is then handed to an image typed
                    // as Bgr, so the channel order of the buffer matches the image type.
                    Gl.glReadPixels( 0, 0, width, height, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, bytes );
                    Emgu.CV.Image<Bgr, Byte> image = new Emgu.CV.Image<Bgr, Byte>( width, height );

                    image.Bytes = bytes;
                    image = image.Flip( Emgu.CV.CvEnum.FLIP.VERTICAL );
                    thumbnails.Add( image.ToBitmap() );
                }
            }

            return thumbnails;
        }

        /// <summary>
        /// Loads the chosen component and then clears the sketch strokes.
        /// </summary>
        public void RegisterObject( int index )
        {
            LoadCuboidComponent( index );
            ClearStrokes();
        }

        /// <summary>
        /// Returns false when there is no modeler; otherwise returns whatever the modeler reports
        /// for that index.
        /// </summary>
        private bool MakeSuggestion( int index )
        {
            if ( cuboidModeler != null )
            {
                return cuboidModeler.MakeSuggestion( index );
            }
            return false;
        }

        #region Implementation specific

        /// <summary>
        /// p is inside when it lies on the same side of each edge as the opposite vertex. SameSide
        /// accepts a zero cross product, so points on an edge or vertex count as inside.
        /// </summary>
        private bool PointInTriangle(Vector2d p, Vector2d a, Vector2d b, Vector2d c)
        {
            if ( SameSide( p, a, b, c ) && SameSide( p, b, a, c ) && SameSide( p, c, a, b ) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The four points are lifted to Vector3d, and the cross product of edge a to b with each
        /// offset from a is taken. Since the edge and the offsets have no z difference, only the z
        /// part of each cross is non-zero, and a non-negative dot product means the same sign. For
        /// example, a=(0,0), b=(1,0), p1=(0,1), p2=(0,2) gives crosses 1 and 2 along z, dot 2, so
        /// the result is true. With p2=(0,-1) the dot is -1 and the result is false.
        /// </summary>
        private bool SameSide( Vector2d p1, Vector2d p2, Vector2d a, Vector2d b )
        {
            Vector3d a3 = new Vector3d( a );
            Vector3d b3 = new Vector3d( b );
            Vector3d p13 = new Vector3d( p1 );
            Vector3d p23 = new Vector3d( p2 );
            Vector3d cp1 = ( b3 - a3 ).Cross( p13 - a3 );
            Vector3d cp2 = ( b3 - a3 ).Cross( p23 - a3 );
            if ( cp1.Dot( cp2 ) >= 0 )
            {
                return true;
            }

            return false;

        }

        #endregion
    }//public class MeshView
}//namespace IsolineSegmentation
