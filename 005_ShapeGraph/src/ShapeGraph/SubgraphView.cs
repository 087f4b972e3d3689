/*
 * Renders a 3D view of one sub-structure (the mesh components in subStructure1) inside a WinForms
 * OpenGL control, and provides drawing helpers for meshes, polygon proxies, ground grids and model
 * graphs. OnPaint clears the buffers and calls Render3dScene. Render3dScene sets a perspective
 * camera with InitMatrix, multiplies the modelview by the live trackball matrix times
 * currTransformation, and draws each component flat-shaded in one palette color. In Viewing mode,
 * mouse down, move and up drive the trackball. On release the gesture is folded into
 * currTransformation and handed to the main form. In Select mode, a release or a left double-click
 * asks the main form to replace the subgraph at viewIndex. The color palette and material arrays
 * are static, so every view reads the same palette, and each new view regenerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using MyOffCore;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

using MyCholmod;



namespace ShapeGraph
{
    /// <summary>
    /// The control routes its mouse input through a trackball. The camera state that is saved and
    /// restored between views is the single matrix currTransformation.
    /// </summary>
    [TypeConverter(typeof(DeformerConverter))]
    public class SubgraphView : SimpleOpenGlControl
    {
        /// <summary>
        /// Viewing sends mouse drags to the trackball. Select ignores down and move events and only
        /// acts on mouse up, by asking the main form to replace this view's subgraph.
        /// </summary>
        public enum EnumOperationMode
        {Viewing, Select}

        /// <summary>
        /// New views start in Viewing mode, so mouse drags rotate, pan or scale until the mode is
        /// changed.
        /// </summary>
        private EnumOperationMode currentMode = EnumOperationMode.Viewing;
        public EnumOperationMode CurrentMode
        {
            set { currentMode = value; }
            get { return currentMode;  }
        }

        /// <summary>
        /// BuildFont uses this OpenGL entry point to turn the glyphs of the font selected into a
        /// device context into a run of display lists.
        /// </summary>
        [DllImport("opengl32")]
        public static extern bool wglUseFontBitmaps(IntPtr hDC, uint first, uint count, uint listBase);

        /// <summary>
        /// BuildFont uses this GDI call to put a font into the device context and then to put the
        /// previous font back.
        /// </summary>
        [DllImport("GDI32.DLL")]
        public static extern IntPtr SelectObject([In()] IntPtr hDC, [In()] IntPtr hfont);

        public delegate void OnPickingHandler(object sender, int index);

        /// <summary>
        /// This palette is static, so all views share it. It is indexed by colorIndex,
        /// faceClusterIndex, MeshComponent.colorIdx and ModelGraphNode.nodeType, so every such
        /// index must stay below its length (53 as built by the constructor).
        /// </summary>
        public static Color[] colorMall = null;

        /// <summary>
        /// Each entry holds RGBA floats in 0..1, derived one-to-one from colorMall by
        /// InitialRandomMaterials.
        /// </summary>
        public static float[][] materialMall = null;

        /// <summary>
        /// This palette slot is forced to gray. InitialRandomColors writes to it directly, so any
        /// palette size passed there must be at least 15.
        /// </summary>
        public static int DEFAULTCOLORINDEX = 14;

        /// <summary>
        /// This is the first of 128 display list ids produced by BuildFont. Character code n is
        /// drawn by list fontBase + n.
        /// </summary>
        public uint fontBase = 0;
        float pointSize = 4.0f;


        Color pointColor = Color.Red;
        Color lineColor = Color.Black;

        /// <summary>
        /// Capture the display screen cap window
        /// </summary>
        public Rectangle screenCapRect = new Rectangle(0,0,800,600);

        // 2D/3D techniques
        ModelGraph modelGraph = null;

        public bool ShowCuboidComponent = false;
        public bool ShowComponent = false;
        public bool showWireFrame = false;
        public bool ShowSolidMesh = false;

        // index to this view
        public int viewIndex = -1;

        // mouse operation
        Vector2d currMousePosition = new Vector2d();
        Vector2d mouseDownPosition = new Vector2d();
        bool isMouseDown = false;
        /// <summary>
        /// This trackball drives interactive viewing. Its bounds follow the control size, its live
        /// matrix is premultiplied onto currTransformation on every render, and it is folded into
        /// currTransformation on mouse up.
        /// </summary>
        Trackball ball = new Trackball(100, 100);
        /// <summary>
        /// This trackball only has its bounds kept in step with the control size.
        /// </summary>
        Trackball editball = new Trackball(100, 100);

        public bool showModel = true;
        public int colorIndex = 0;
        /// <summary>
        /// This is the accumulated model transform. Render methods compose it as ball.GetMatrix() *
        /// currTransformation. OnMouseUp updates it, SetTransformation and LoadCamera replace it,
        /// and Clear resets it to identity.
        /// </summary>
        private Matrix4d currTransformation = Matrix4d.IdentityMatrix();

        //debug
        public bool drawmodel = false;

        // default projection mode
        private bool useGLOrthoProjection = false;
        /// <summary>
        /// ObtainGLProjector assigns this field. It stays null until that method is first called.
        /// </summary>
        private OpenGLProjector glProjector = null;

        public bool drawGroundGrids = true;

        /// <summary>
        /// This array holds one palette index per face for DrawFlatShaded_Color, which draws
        /// nothing unless its length equals the mesh's FaceCount.
        /// </summary>
        private int[] faceClusterIndex = null;

        public List<MeshComponent> metaComponents = null;
        public List<MeshComponent> meshComponents = null;

        /// <summary>
        /// These are the components Render3dScene actually draws. When this is null, only the
        /// cleared background is shown.
        /// </summary>
        public List<MeshComponent> subStructure1 = null;
        public List<MeshComponent> subStructure2 = null;

        MyGeometry.Mesh mesh = null;
        /// <summary>
        /// This is the half-extent of the ground grid. With 2, the grid spans -2..2 along both of
        /// its in-plane axes.
        /// </summary>
        static double gridWidth = 2;

        public int gridAxis = 1;
        /// <summary>
        /// grid_p0 to grid_p1 is the first grid edge and grid_p0 to grid_p2 is the second. By
        /// default the grid lies in the plane y = -0.5.
        /// </summary>
        Vector3d grid_p0 = new Vector3d(-gridWidth, -0.5, gridWidth);
        Vector3d grid_p1 = new Vector3d(gridWidth, -0.5, gridWidth);
        Vector3d grid_p2 = new Vector3d(-gridWidth, -0.5, -gridWidth);
        Vector3d grid_p3 = new Vector3d(gridWidth, -0.5, -gridWidth);

        /// <summary>
        /// This point gives the grid plane's position along the chosen axis. AdjustGridOrientation
        /// replaces it with the mesh's minimum corner.
        /// </summary>
        Vector3d bottomPoint = new Vector3d(0, -0.5, 0);

        public interface IMeshDisplay
        {
            void Display();
            void SetData();
        }

        /// <summary>
        /// The order here matters. The rendering contexts must exist before InitOpenGL issues any
        /// GL call, and the colors must be built before the materials, because materials read
        /// colorMall.
        /// </summary>
        public SubgraphView()
        {

            // With AutoMakeCurrent set, the control makes its GL context current before painting.
            // OnPaint still calls MakeCurrent explicitly.
            this.AutoMakeCurrent = true;
            this.InitializeContexts();

            InitOpenGL();       
           
            this.InitialRandomColors(53);
            this.InitialRandomMaterials(53);

            // Child controls get the same double-click handler, so a double-click over any of them
            // behaves like one on the view itself.
            foreach (Control ctrl in Controls)
            {
                ctrl.MouseDoubleClick += new MouseEventHandler(SubgraphView_MouseDoubleClick);
            }
            this.MouseDoubleClick += new MouseEventHandler(SubgraphView_MouseDoubleClick);
        }
        // random Unique colors
        public void InitialRandomColors(int K)
        {
            // Each channel comes from Next(0, 255), whose upper bound is exclusive, so random
            // channels range 0..254. A new Random is created on each call.
            Random r = new Random();
            colorMall = new Color[K];
            for (int i = 0; i < K; i++)
            {

                colorMall[i] = Color.FromArgb(r.Next(0, 255), r.Next(0, 255), r.Next(0, 255));
            }

            int cnt = 0;
            // Because this flag is false, the fixed colors below replace the first ten random
            // ones. With K = 53, slots 0-9 are fixed, slot 14 is gray and the rest stay random.
            // Slots 2 and 5 hold the same yellow.
            bool random = false;
            if (!random)
            {
                colorMall[cnt] = Color.FromArgb(153, 255, 153);
                colorMall[cnt + 1] = Color.FromArgb(255, 153, 153);
                colorMall[cnt + 2] = Color.FromArgb(255, 255, 51);
                colorMall[cnt + 3] = Color.FromArgb(152, 78, 163);
                colorMall[cnt + 4] = Color.FromArgb(219, 147, 112);
                colorMall[cnt + 5] = Color.FromArgb(255, 255, 51);
                colorMall[cnt + 6] = Color.FromArgb(193, 255, 193);
                colorMall[cnt + 7] = Color.FromArgb(52, 68, 211);
                colorMall[cnt + 8] = Color.FromArgb(255, 182, 193);
                colorMall[cnt + 9] = Color.FromArgb(122, 221, 173);

                colorMall[DEFAULTCOLORINDEX] = Color.Gray;
            }
        }

        public void InitialRandomMaterials(int K)
        {
            // i % K equals i because i < K, so each material is simply the matching palette color
            // scaled to 0..1. For example, (153, 255, 153) becomes (0.6, 1.0, 0.6, 1). This must
            // run after InitialRandomColors with a K no larger than the palette's.
            Random r = new Random();
            materialMall = new float[K][];
            for (int i = 0; i < K; i++)
            {
                int index = i % K;
                materialMall[i] = new float[] { colorMall[index].R / 255.0f, colorMall[index].G / 255.0f, colorMall[index].B / 255.0f, 1.0f };
            }
        }

        #region display
        /// <summary>
        /// This designer stub only suspends and resumes layout and sets no properties.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SubgraphView
            // 
            this.ResumeLayout(false);

        }

        /// <summary>
        /// A zero width or height is skipped, so scaleRatio and the trackball bounds never become
        /// zero.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Size size = this.Size;
            if (size.Width == 0 || size.Height == 0)
                return;
            // scaleRatio is the shorter side in pixels. For 800x600 it is 600, and middle-button
            // pan coordinates are divided by it.
            scaleRatio = size.Width > size.Height ? size.Height : size.Width;
            ball.SetBounds(size.Width * 1.0, size.Height * 1.0);
            editball.SetBounds(size.Width * 1.0, size.Height * 1.0);
            Refresh();
        }


        /// <summary>
        /// In the designer, only the base painting runs, so no GL calls are made there.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
            {
                base.OnPaint(e);
            }
            else
            {
                this.MakeCurrent();
                // The clear color is set to white on every frame, which overrides the black set in
                // InitOpenGL.
                Gl.glClearColor(1.0f, 1.0f, 1.0f, 0.0f);
                Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT);

                // for 3d viz part
                this.Render3dScene();
                

                // The scene is drawn into the back buffer and becomes visible only when the
                // buffers are swapped.
                base.SwapBuffers();
            }
        }

        /// <summary>
        /// This builds 128 display lists, one per character code 0..127, from a bold 10-point Arial
        /// font. The font is selected into the paint HDC only for the wglUseFontBitmaps call.
        /// </summary>
        private void BuildFont(PaintEventArgs pe)
        {
            IntPtr hdc = pe.Graphics.GetHdc();
            IntPtr oldFont = IntPtr.Zero;
            Font font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point, 0);
            fontBase = (uint)Gl.glGenLists(128);

            IntPtr hFont = font.ToHfont();
            oldFont = SelectObject(hdc, hFont);
            bool success = wglUseFontBitmaps(hdc, 0, 128, fontBase);

            // The previous font is restored and the HDC released before the success check, so a
            // failure still returns the device context.
            SelectObject(hdc, oldFont);
            pe.Graphics.ReleaseHdc(hdc);


            if (!success)
                throw new System.Exception();
        }
        
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Y is flipped so the origin is at the bottom-left, matching OpenGL window
            // coordinates. For example, in a 600-pixel-high view, e.Y = 100 becomes 500.
            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            // The press position is kept so that OnMouseUp can tell a plain click from a drag.
            mouseDownPosition = currMousePosition;
            isMouseDown = true;

            switch (currentMode)
            {
                case EnumOperationMode.Select:
                    break;
                case EnumOperationMode.Viewing:
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            ball.Click(currMousePosition, Trackball.MotionType.Rotation);
                            break;

                        case MouseButtons.Middle:
                            // Pan positions are divided by the shorter side so panning is measured
                            // relative to the view size. In a 600-pixel view, (300, 300) becomes
                            // (0.5, 0.5). Drag applies the same scaling.
                            ball.Click(currMousePosition / scaleRatio, Trackball.MotionType.Pan);
                            break;

                        case MouseButtons.Right:
                            ball.Click(currMousePosition, Trackball.MotionType.Scale);
                            break;
                    }
                    break;
                default :
                    break;
            }

        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            switch (currentMode)
            {
                case EnumOperationMode.Select:
                    break;
                case EnumOperationMode.Viewing:
                    // Drags are processed only while a press has been recorded. Each button reuses
                    // the scaling it used in Click, and Refresh redraws with the trackball's
                    // current matrix.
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
                default :
                    break;
            }
        }

        /// <summary>
        /// In Viewing mode, a release at the exact press position returns early and leaves the
        /// transform unchanged. In Select mode, any release asks the main form to replace this
        /// view's subgraph.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            currMousePosition = new Vector2d(e.X, this.Height - e.Y);
            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                        if (currMousePosition == mouseDownPosition)
                            return;
                        Matrix4d m = ball.GetMatrix();

                        // The trackball matrix is multiplied on the left, the same order the
                        // render methods use, so the stored result matches what was on screen
                        // during the drag.
                        currTransformation = m * currTransformation;

                        // The accumulated matrix goes to the main form's RefreshSubgraphViews.
                        Program.GetFormMain().RefreshSubgraphViews(currTransformation);

                        // The gesture is ended only after its matrix has been folded into
                        // currTransformation, and before the view is redrawn.
                        ball.End();
                        this.Refresh();
                    break;
                case EnumOperationMode.Select:
                        Program.GetFormMain().ReplaceASubgraph(this.viewIndex);
                    break;
            }
        }

        void SubgraphView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a left double-click triggers replacement. Other buttons are ignored.
            if (e.Button == MouseButtons.Left)
            {
                Program.GetFormMain().ReplaceASubgraph(this.viewIndex);
               
                this.Refresh();
            }
            
        }

        //other stuffs
        /// <summary>
        /// Set current transformation to the one given
        /// </summary>
        /// <param name="transformation"></param>
        public void SetTransformation(Matrix4d transformation)
        {
            // This stores a new Matrix4d built from the given one. The next paint composes it with
            // the trackball matrix.
            currTransformation = new Matrix4d(transformation);
        }

     
        /// <summary>
        /// This follows the same camera setup as Render3dScene but draws the node-and-edge graph
        /// from DrawMatchedModelGraph instead of meshes.
        /// </summary>
        private void Render3dGraph()
        {
            this.InitMatrix();

           
            // The trackball matrix goes first so the live drag is applied on top of the stored
            // transform. The product is transposed before flattening because glMultMatrixd reads
            // column-major order.
            Matrix4d m = ball.GetMatrix() * currTransformation;

            Matrix4d t = m;

        
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glMultMatrixd(t.Transpose().ToArray());

            Gl.glEnable(Gl.GL_NORMALIZE);

            this.DrawMatchedModelGraph();

            Gl.glPopMatrix();

            Gl.glPopMatrix();
        }

        /// <summary>
        /// gluOrtho2D with bottom = Height and top = 0 gives pixel coordinates with the origin at
        /// the top-left. DrawModelGraph's nodePos values are interpreted in that space.
        /// </summary>
        private void Render2dScene()
        {
            Gl.glPushMatrix();

            Gl.glViewport(0, 0, Size.Width, Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Size.Width, Size.Height, 0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            Gl.glPushMatrix();

            Gl.glColor3f(1.0f, 1.0f, 1.0f);
            this.DrawModelGraph();

            Gl.glPopMatrix();

            Gl.glPopMatrix();
        }

        /// <summary>
        /// This is the render path OnPaint uses. It sets the perspective camera, applies the
        /// composed transform and draws each component of subStructure1 flat-shaded in
        /// colorMall[colorIndex].
        /// </summary>
        private void Render3dScene()
        {
            this.InitMatrix();
        
            Matrix4d m = ball.GetMatrix() * currTransformation;
            Matrix4d t= m;

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glMultMatrixd(t.Transpose().ToArray());

            Gl.glEnable(Gl.GL_NORMALIZE);

            if (this.subStructure1 != null)
            {
                foreach (MeshComponent mc in this.subStructure1)
                {
                    // All components share one color, so colorIndex must be a valid palette index
                    // (0..52 with the constructor's palette).
                    this.DrawFlatShaded(mc.mesh, colorMall[colorIndex]);
                }
            }
            Gl.glPopMatrix();

            Gl.glPopMatrix();
        }

        /// <summary>
        /// In perspective mode the composed transform is pushed onto the modelview stack while the
        /// OpenGLProjector is created, then popped. In ortho mode the projector is created from
        /// whatever matrices are current.
        /// </summary>
        public void ObtainGLProjector()
        {
            if (!useGLOrthoProjection)
            {
                Gl.glPushMatrix();
                Matrix4d m = ball.GetMatrix()*currTransformation;
                Gl.glMultMatrixd(m.Transpose().ToArray());

                glProjector = new OpenGLProjector();
                Gl.glPopMatrix();
            }
            else
            {
                glProjector = new OpenGLProjector();
            }
        }

        /// <summary>
        /// This stays 0 until the first resize with a nonzero size.
        /// </summary>
        double scaleRatio = 0;

        public void ScreenCaptureDefault()
        {
            ScreenCapture(screenCapRect, @"d:\\cap1.jpg");
        }

        /// <summary>
        /// The width and height are rounded down to multiples of 4. For example, 803x602 becomes
        /// 800x600, so each 3-byte BGR row is a multiple of 4 bytes and fits OpenGL's default
        /// 4-byte pack alignment without padding.
        /// </summary>
        public void ScreenCapture(Rectangle rect, string file)
        {
            int width = rect.Width;
            int height = rect.Height;
            width = width - width % 4;
            height = height - height % 4;
            // enforce refreshing
            this.Refresh();
            // The view is repainted before glReadPixels so the pixels read reflect the current
            // scene.
            this.Refresh();


            byte[] textureData = new byte[width * height * 3];
          
            // rect.X and rect.Y are window coordinates with the origin at the bottom-left, the
            // same frame DrawScreenCapRect uses. The buffer holds width * height * 3 bytes.
            Gl.glReadPixels(rect.X, rect.Y, width, height, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, textureData);

          
            Program.OutputText("saved screen cap file to " + file, true);
        }

        /// <summary>
        /// OpenGL initialization
        /// </summary>
        void InitOpenGL()
        {
            // This runs once from the constructor after the contexts exist. Lights are set right
            // after glLoadIdentity because glLightfv transforms light positions by the current
            // modelview, which fixes the lights relative to the eye.
            Gl.glClearColor(1.0f, 1.0f, 1.0f, 0.0f);

            /* enable depth buffer and smoothing */
            Gl.glDisable(Gl.GL_DITHER);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            SetDefaultMaterial();
            Gl.glLoadIdentity();
            SetDefaultLight();

            //fog
            float[] fogColor = new float[] { 0.3f, 0.3f, 0.4f, 1.0f };
            // In linear mode only the fog start and end depths matter, since density applies to
            // the exponential modes. Fog affects drawing only where GL_FOG is enabled, and this
            // method does not enable it.
            Gl.glFogi(Gl.GL_FOG_MODE, Gl.GL_LINEAR); // Fog Mode
            Gl.glFogfv(Gl.GL_FOG_COLOR, fogColor); // Set Fog Color
            Gl.glFogf(Gl.GL_FOG_DENSITY, 0.35f); // How Dense Will The Fog Be
            Gl.glHint(Gl.GL_FOG_HINT, Gl.GL_DONT_CARE); // Fog Hint Value
            Gl.glFogf(Gl.GL_FOG_START, 5.0f); // Fog Start Depth
            Gl.glFogf(Gl.GL_FOG_END, 25.0f);

            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // This unit ortho projection only holds until the first paint, when InitMatrix
            // replaces it.
            Gl.glOrtho(0, 1, 0, 1, -1, 1);
        }

        /// <summary>
        /// OpenGL initialization (lights/materials)
        /// </summary>
        void SetDefaultLight()
        {
            /* set lighting for scene */
            float[] lightPos0 = new float[] { 0.1f, 0.1f, -0.02f, 0.0f };
            // A w component of 0 makes all three lights directional. These are directions, not
            // points, so distance does not change their effect.
            float[] lightPos1 = new float[] { -0.1f, 0.1f, -0.02f, 0.0f };
            float[] lightPos2 = new float[] { 0.0f, 0.0f, 0.1f, 0.0f };

            float[] d0 = new float[] { 0.7f, 0.7f, 0.8f, 1.0f };
            float[] d1 = new float[] { 0.8f, 0.7f, 0.7f, 1.0f };
            float[] d2 = new float[] { 1f, 1f, 1f, 1.0f };

            // Each light uses the same color for specular and diffuse. Light 2 shines from +z in
            // white, and the other two are slightly tinted.
            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, lightPos0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, d0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, d0);

            Gl.glEnable(Gl.GL_LIGHT1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, lightPos1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, d1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, d1);

            Gl.glEnable(Gl.GL_LIGHT2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, lightPos2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_SPECULAR, d2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, d2);
        }

        void SetDefaultMaterial()
        {
            // These values apply to both faces. The shininess of 120 is within OpenGL's 0..128
            // range. DrawFlatShaded and DrawSphere later override only the diffuse color.
            float[] ambient = { 0.1f, 0.1f, 0.1f, 1.0f };
            float[] diffuse = { 0.7f, 0.7f, 0.5f, 1.0f };
            float[] specular = { 1.0f, 1.0f, 1.0f, 1.0f };
            float[] shininess = { 120.0f };

            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, ambient);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, diffuse);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, specular);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, shininess);
        }

        /// <summary>
        /// Orthogonal viewing
        /// </summary>
        void InitMatrix_Ortho()
        {
            //////////set viewing volume
            /////////////////set viewport transformation T_vp/////////////
            /////////////////set orthogonal projection transformation P//
            //get control size

            Size newSize = this.Size;
            // The shorter side spans one unit. For 800x600, xx = 0.667, so x covers -0.667..0.667
            // and y covers -0.5..0.5, with depth -100..100.
            double width = newSize.Width;
            double height = newSize.Height;

            //alter viewport setting according to size
            Gl.glViewport(0, 0, newSize.Width, newSize.Height);


            /* Projection transformation */
            Gl.glMatrixMode(Gl.GL_PROJECTION);


            /* set viewing frustum */
            Gl.glLoadIdentity();

            if (width > height)
            {
                double xx = width / height / 2;
                Gl.glOrtho(-xx, xx, -0.5, 0.5, -100, 100);
            }
            else
            {
                double yy = height / width / 2;
                Gl.glOrtho(-0.5, 0.5, -yy, yy, -100, 100);
            }

            ////////////set modelview matrix M_m///////////////

            /* Modeling transformation  */
            Gl.glMatrixMode(Gl.GL_MODELVIEW);

            Gl.glLoadIdentity();
        }

        void InitMatrix()
        {
            //////////set viewing volume
            /////////////////set viewport transformation T_vp/////////////
            /////////////////set perspective projection transformation P/////

            //get control size
            Size newSize = this.Size;
            // This sets a 60-degree vertical field of view with aspect width/height and clip
            // planes 0.01..100. The camera sits at (0.3, 0.5, 2), looks at (0.3, 0, 0) and has y
            // up.
            double width = newSize.Width;
            double height = newSize.Height;

            //alter viewport setting according to size
            Gl.glViewport(0, 0, newSize.Width, newSize.Height);


            /* Projection transformation */

            Gl.glMatrixMode(Gl.GL_PROJECTION);

            Gl.glLoadIdentity();

            Glu.gluPerspective(60, width / height, 0.01, 100);

            ////////////set modelview matrix M_m///////////////

            /* Modeling transformation  */
            Gl.glMatrixMode(Gl.GL_MODELVIEW);

            // The modelview is reset before gluLookAt, so the scene transform multiplied in
            // afterwards is applied in model space, before the camera.
            Gl.glLoadIdentity();

            Glu.gluLookAt(0.3, 0.5, 2, 0.3, 0.0, 0.0, 0.0, 1.0, 0.0);
        }

        #region geometric primitive rendering

        /// <summary>
        /// Mathematically draw a mesh
        /// </summary>
        /// <param name="m"></param>
        unsafe private void DrawWireframe(MyGeometry.Mesh m, Color c)
        {
            // Triangles are drawn straight from the mesh arrays. VertexPos is packed xyz doubles,
            // and FaceIndex holds three vertex indices per face, hence FaceCount * 3 indices. The
            // arrays are pinned with fixed so they cannot move during the calls.
            if (m == null) return;

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(1);

            // set position data (x, y and z)
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            fixed (double* pf = m.VertexPos)
            {
                fixed (int* pi = m.FaceIndex)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(pf));

                    Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(pi));
                }
            }
            // Disable States
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            // Culling and lighting are re-enabled on exit, while the polygon mode stays GL_LINE
            // for later draws.
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Mathematically draw a mesh according to face normal information
        /// </summary>
        /// <param name="m"></param>
        unsafe private void DrawFlatShaded(MyGeometry.Mesh m, Color c)
        {
            // A null mesh draws nothing. Otherwise c becomes the diffuse material, so the color
            // shows through lighting rather than through glColor.
            if (m == null) return;

            float[] mat = { c.R / 255f, c.G / 255f, c.B / 255f, 1 };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, (float[])mat);

            
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            fixed (double* pVertexArr = m.VertexPos)
            {
                fixed (double* pfn = m.FaceNormal)
                {
                    fixed (int* pi = m.FaceIndex)
                    {
                        Gl.glBegin(Gl.GL_TRIANGLES);

                        // j advances by 3 per face, so face i uses the normal at
                        // FaceNormal[3i..3i+2] and vertices at pi[j..j+2] * 3. For face 2, j = 6:
                        // the normal starts at pfn + 6 and the vertices are pi[6], pi[7] and
                        // pi[8].
                        for (int i = 0, j = 0; i < m.FaceCount; ++i, j += 3)
                        {
                            Gl.glNormal3dv(new IntPtr(pfn + j));
                            Gl.glVertex3dv(new IntPtr(pVertexArr + pi[j] * 3));
                            Gl.glVertex3dv(new IntPtr(pVertexArr + pi[j + 1] * 3));
                            Gl.glVertex3dv(new IntPtr(pVertexArr + pi[j + 2] * 3));
                        }

                        Gl.glEnd();
                    }
                }

            }
            // Normalize, lighting and culling are all disabled on exit, whatever their state was
            // before.
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_CULL_FACE);
        }

        unsafe private void DrawFlatShaded_Color(MyGeometry.Mesh m)
        {
            // Nothing is drawn unless every face has a cluster index. Each index must also fall
            // inside colorMall.
            if (m == null || faceClusterIndex == null || faceClusterIndex.Length != m.FaceCount)
                return;

            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            fixed (double* pVertexArr = m.VertexPos)
            {
                fixed (double* pfn = m.FaceNormal)
                {
                    fixed (int* pi = m.FaceIndex)
                    {
                        Gl.glBegin(Gl.GL_TRIANGLES);

                        for (int i = 0, j = 0; i < m.FaceCount; ++i, j += 3)
                        {
                            // The palette color is set per face just before that face's normal and
                            // vertices, so each triangle takes its cluster's color.
                            Color c = colorMall[faceClusterIndex[i]];
                            Gl.glColor3ub(c.R, c.G, c.B);

                            Gl.glNormal3dv(new IntPtr(pfn + j));
                            Gl.glVertex3dv(new IntPtr(pVertexArr + pi[j] * 3));
                            Gl.glVertex3dv(new IntPtr(pVertexArr + pi[j + 1] * 3));
                            Gl.glVertex3dv(new IntPtr(pVertexArr + pi[j + 2] * 3));
                        }
                        Gl.glEnd();
                    }
                }
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Mathematically draw a mesh according to vertex normal information
        /// </summary>
        /// <param name="m"></param>
        unsafe private void DrawSmoothShaded(MyGeometry.Mesh m, Color c)
        {
            // Per-vertex normals are used with smooth shading, so VertexNormal must use the same
            // packed xyz layout and vertex order as VertexPos.
            if (m == null) return;
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);

            // All triangles are drawn in individual vertex normals mode 
            fixed (double* pVertexArr = m.VertexPos)
            {
                fixed (double* pVertexNormal = m.VertexNormal)
                {
                    fixed (int* pi = m.FaceIndex)
                    {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(pVertexArr));

                        Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr(pVertexNormal));

                        Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(pi));
                    }
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_LIGHTING);
        }


        unsafe private void DrawTransparent(MyGeometry.Mesh m, Color c)
        {
            if (m == null) return;
            // An alpha of 120 out of 255 gives about 47% opacity. All attributes and client-array
            // state are pushed, so the pops at the end restore everything changed here.
            byte alpha = 120;
            Gl.glPushClientAttrib(Gl.GL_CLIENT_VERTEX_ARRAY_BIT);
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);

            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);

            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glEnable(Gl.GL_CULL_FACE);
            // With depth testing off, hidden faces also blend into the image instead of being
            // discarded.
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glColor4ub(c.R, c.G, c.B, alpha);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);

            // All triangles are drawn in individual vertex normals mode 
            fixed (double* pVertexArr = m.VertexPos)
            {
                fixed (double* pVertexNormal = m.VertexNormal)
                {
                    fixed (int* pi = m.FaceIndex)
                    {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pVertexArr);
                        Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pVertexNormal);

                        Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)pi);
                    }
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_BLEND);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glPopAttrib();
            Gl.glPopClientAttrib();
        }

 
        #endregion


        #region display
        /// <summary>
        /// This uses a pixel projection with the origin at the bottom-left, the same frame
        /// ScreenCapture reads from, and outlines screenCapRect in red. Both matrix stacks are
        /// pushed here and popped before returning.
        /// </summary>
        private void DrawScreenCapRect()
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, this.Width, 0, this.Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glColor3f(1, 0, 0);
            Gl.glRectd(screenCapRect.X, screenCapRect.Y, screenCapRect.X + screenCapRect.Width, screenCapRect.Height + screenCapRect.Y);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// gluCylinder extends along +z, so the frame is rotated by acos(dir.z) degrees about z ×
        /// dir = (-dir.y, dir.x, 0). For dir = (1, 0, 0), that is 90 degrees about (0, 1, 0), which
        /// turns +z into +x.
        /// </summary>
        public void DrawCylinder(Vector3d u, Vector3d v, double radius, Color c)
        {
            double length = (u - v).Length();
            Vector3d dir = (v - u).Normalize();
            double haha = radius;
            // The end spheres use half the tube radius.
            double radius2 = haha / 2;

            double angle = Math.Acos(dir.z / dir.Length()) * 180 / Math.PI;

            Glu.GLUquadric glUquadric = Glu.gluNewQuadric();

            Color cc = Color.SkyBlue;

            Gl.glColor3ub(cc.R, cc.G, cc.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            // The sphere at u is sky blue. The sphere at v is drawn after the cylinder's color c
            // is set, so it takes c.
            Glu.gluSphere(glUquadric, radius2, 40, 40);
            Gl.glPopMatrix();

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            Glu.gluCylinder(glUquadric, radius, radius, length, 40, 40);
            Gl.glPopMatrix();

            Gl.glPushMatrix();
            Gl.glTranslated(v.x, v.y, v.z);
            Gl.glRotated(angle, -dir.y, dir.x, 0);
            Glu.gluSphere(glUquadric, radius2, 40, 40);
            Gl.glPopMatrix();
            Glu.gluDeleteQuadric(glUquadric);
        }

        /// <summary>
        /// Lighting is on here, so the color comes from the diffuse material rather than glColor.
        /// Lighting and normalize are disabled on return.
        /// </summary>
        public void DrawSphere(Vector3d u, double radius, Color c)
        {
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Glu.GLUquadric glUquadric = Glu.gluNewQuadric();

            float[] mat = { c.R / 255f, c.G / 255f, c.B / 255f, 1 };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, (float[])mat);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(glUquadric, radius, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(glUquadric);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);
        }

        #endregion

        #region ScreenCapture
        public void SaveCamera(StreamWriter sw)
        {
            // This writes the 16 entries row by row, one number per line. LoadCamera reads them
            // back in the same order.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    sw.WriteLine(currTransformation[i, j]);
            }
        }
        public void LoadCamera(StreamReader sw)
        {
            // Entry i goes to row i / 4 and column i % 4, so i = 6 lands in [1, 2]. Fewer than 16
            // lines, or a value that is not a number, makes double.Parse throw. Both methods use
            // the current culture's number format.
            currTransformation = new Matrix4d();
            for (int i = 0; i < 16; i++)
            {
                string line = sw.ReadLine();
                int a=i/4;
                int b=i%4;
                currTransformation[a,b]= double.Parse(line);
            }
        }

        #endregion

        #endregion

        #region break function

        /// <summary>
        /// This drops the mesh components and graph, resets the transform to identity and repaints.
        /// </summary>
        public void Clear()
        {
            meshComponents = null;
            modelGraph = null;
            currTransformation = Matrix4d.IdentityMatrix();
            this.Refresh();
        }
        #endregion



        #region new visualziaton stuff. to be tuned

        /// <summary>
        /// The line width is set to 2 only for this segment and then put back to 1.
        /// </summary>
        private void DrawLine(Vector3d u, Vector3d v, Color c)
        {
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3d(u.x, u.y, u.z);
            Gl.glVertex3d(v.x, v.y, v.z);
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
        }

        /// <summary>
        /// Faces are filled in solid c with depth testing on, in reverse list order. The edges are
        /// then drawn with depth testing off, so outlines show through the faces.
        /// </summary>
        private void DrawProxy3D_Flat(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
                return;
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glColor3ub(c.R, c.G, c.B);

            for (int i = cuboid.polygons.Count - 1; i >= 0; --i)
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon polygon = cuboid.polygons[i];
                foreach (Point3 p in polygon.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                }
                Gl.glEnd();
            }

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_NORMALIZE);

            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Gl.glLineWidth(width);

            Gl.glBegin(Gl.GL_LINES);

            foreach (Polygon polygon in cuboid.polygons)
            {
                for (int i = 0; i < polygon.points3.Count; i++)
                {
                    Point3 u = polygon.points3[i];
                    // The modulo closes each polygon. With 4 points, the edges are 0-1, 1-2, 2-3
                    // and 3-0.
                    Point3 v = polygon.points3[(i + 1) % polygon.points3.Count];

                    Gl.glVertex3d(u.pos.x, u.pos.y, u.pos.z);
                    Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);

            // Lighting is enabled on exit even though it was never disabled here.
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Only the proxy's polygon edges are drawn, as unlit lines of the given width. Lighting is
        /// re-enabled on return.
        /// </summary>
        private void DrawProxy3D(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
                return;
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Gl.glLineWidth(width);

            Gl.glBegin(Gl.GL_LINES);

            foreach (Polygon polygon in cuboid.polygons)
            {
                for (int i = 0; i < polygon.points3.Count; i++)
                {
                    Point3 u = polygon.points3[i];
                    Point3 v = polygon.points3[(i + 1) % polygon.points3.Count];

                    Gl.glVertex3d(u.pos.x, u.pos.y, u.pos.z);
                    Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);

            Gl.glEnable(Gl.GL_LIGHTING);
        }
       
        /// <summary>
        /// The fill uses alpha 40, about 16% opacity, with depth testing off. The outline is then
        /// drawn in gray 92 at width 1, whatever the width argument is.
        /// </summary>
        private void DrawPolygon_Transparent(Polygon plg, Color c, float width)
        {
            if (plg == null)
                return;

            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            // Color.FromArgb(40, c) keeps c's RGB and replaces only the alpha.
            Color cc = Color.FromArgb(40,c);

            Gl.glColor4ub(cc.R,cc.G,cc.B,cc.A);
            Gl.glBegin(Gl.GL_POLYGON);
            foreach (Point3 p in plg.points3)
            {
                Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
            }
            Gl.glEnd();
            
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glColor3ub(92, 92, 92);
            Gl.glLineWidth(1.0f);

            
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < plg.points3.Count; i++)
            {
                Point3 u = plg.points3[i];
                Point3 v = plg.points3[(i + 1) % plg.points3.Count];

                Gl.glVertex3d(u.pos.x, u.pos.y, u.pos.z);
                Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
            }
            Gl.glEnd();
           
            Gl.glLineWidth(1.0f);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        /// <summary>
        /// This is the same fill-then-outline scheme as DrawPolygon_Transparent, applied to every
        /// polygon of the proxy. Blending is disabled on exit.
        /// </summary>
        private void DrawProxy_Transparent(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
                return;

            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            
            Color cc = Color.FromArgb(40, c);

            Gl.glColor4ub(cc.R, cc.G, cc.B, cc.A);

            for (int i = cuboid.polygons.Count - 1; i >= 0; --i)
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon polygon = cuboid.polygons[i];
                foreach (Point3 p in polygon.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                }
                Gl.glEnd();
            }

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);

            Gl.glColor3ub(92, 92, 92);

            Gl.glLineWidth(1.0f);

            Gl.glBegin(Gl.GL_LINES);

            foreach (Polygon polygon in cuboid.polygons)
            {
                for (int i = 0; i < polygon.points3.Count; i++)
                {
                    Point3 u = polygon.points3[i];
                    Point3 v = polygon.points3[(i + 1) % polygon.points3.Count];

                    Gl.glVertex3d(u.pos.x, u.pos.y, u.pos.z);
                    Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// One face is filled in red, or green when tag is 2, at alpha 200. polyIndex must be a
        /// valid index into cuboid.polygons.
        /// </summary>
        private void DrawProxy_Highlight(PolyProxy cuboid, int polyIndex,int tag)
        {
            if (cuboid == null)
                return;

            Color c= Color.Red;

            if (tag == 2)
                c=Color.Green;

            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
           
            Color cc = Color.FromArgb(200, c);

            Gl.glColor4ub(cc.R, cc.G, cc.B, cc.A);

            Gl.glBegin(Gl.GL_POLYGON);
            Polygon polygon = cuboid.polygons[polyIndex];
            foreach (Point3 p in polygon.points3)
            {
                Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
            }
            Gl.glEnd();
            

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_BLEND);
        }
        #endregion


        /// <summary>
        /// This shifts the mesh so its lowest vertex sits at y = -0.5, the default grid height. If
        /// the lowest y is 0.2, the shift is 0.7, and 0.2 becomes -0.5.
        /// </summary>
        public void MoveMesh2Ground()
        {
            if (this.mesh == null)
                return;

            MyGeometry.Mesh m=this.mesh;
            double minY = double.MaxValue;
            for (int i = 0, j = 0; i < m.VertexCount; ++i, j += 3)
            {
                double gga = m.VertexPos[j + 1];
                if (gga < minY)
                {
                    minY = gga;
                }
            }
            // minY becomes the shift amount, the lowest y plus 0.5, which is subtracted from every
            // y below.
            minY += 0.5;
            for (int i = 0, j = 0; i < m.VertexCount; ++i, j += 3)
                m.VertexPos[j + 1] -= minY;

            if (meshComponents != null)
            {
                foreach (MeshComponent mc in meshComponents)
                {
                    for (int i = 0, j = 0; i < mc.vertexCount; ++i, j += 3)
                        mc.vertexPos[j + 1] -= minY;
                    // The components and their bounding-box centers and corners are shifted by the
                    // same amount so they stay aligned with the mesh.
                    mc.boundingBox.center.pos.y -= minY;
                    foreach (Point3 p in mc.boundingBox.points3)
                        p.pos.y -= minY;
                }
            }
            

        }

        /// <summary>
        /// This writes PostScript stroke commands that outline the square from (100, 100) to (600,
        /// 600).
        /// </summary>
        private void DrawRect(StreamWriter sw)
        {
            sw.WriteLine("100 100 moveto 100 600 lineto stroke ");
            sw.WriteLine("100 600 moveto 600 600 lineto stroke ");
            sw.WriteLine("600 600 moveto 600 100 lineto stroke ");
            sw.WriteLine("600 100 moveto 100 100 lineto stroke ");
        }

        #region new stuffs (to be traitors of current visualizer)

        /// <summary>
        /// The grid is placed through the mesh's minimum corner. The axis index is fixed at 1, so
        /// the grid is always horizontal, at the mesh's lowest y.
        /// </summary>
        private void AdjustGridOrientation()
        {
            if (this.mesh == null)
                return;

            bottomPoint = this.mesh.MinCoord();

            Vector3d delta = this.mesh.MaxCoord() - this.bottomPoint;
            int maxIndex = 1;

            SetGridOrientation(maxIndex);
        }
        /// <summary>
        /// The grid plane is set perpendicular to whichAxis through bottomPoint. Any value other
        /// than 0, 1 or 2 leaves the corners unchanged but still stores whichAxis.
        /// </summary>
        private void SetGridOrientation(int whichAxis)
        {
            switch (whichAxis)
            {
                case 0:
                    grid_p0 = new Vector3d(bottomPoint.x, -gridWidth, gridWidth);
                    grid_p1 = new Vector3d(bottomPoint.x, gridWidth, gridWidth);
                    grid_p2 = new Vector3d(bottomPoint.x, -gridWidth, -gridWidth);
                    break;

                case 1:
                    grid_p0 = new Vector3d(-gridWidth, bottomPoint.y, gridWidth);
                    grid_p1 = new Vector3d(gridWidth, bottomPoint.y, gridWidth);
                    grid_p2 = new Vector3d(-gridWidth, bottomPoint.y, -gridWidth);
                    break;

                case 2:
                    grid_p0 = new Vector3d(-gridWidth, gridWidth, bottomPoint.z);
                    grid_p1 = new Vector3d(gridWidth, gridWidth, bottomPoint.z);
                    grid_p2 = new Vector3d(-gridWidth, -gridWidth, bottomPoint.z);
                    break;
            }

            this.gridAxis = whichAxis;
        }
        #endregion

        /// <summary>
        /// This repositions the grid for the current mesh and repaints. The record argument is not
        /// read.
        /// </summary>
        public void SetModel(MeshRecord rec)
        {
            AdjustGridOrientation();

            this.Refresh();
        }

        public void ChangeCurrentModel()
        {
            this.AdjustGridOrientation();
            Refresh();

        }

        /// <summary>
        /// With N = 16, the spacing is 4 / 16 = 0.25, so 17 lines run in each direction. For axis
        /// 1, the first set runs along x at z = 2 down to -2, and the second set runs along z at x
        /// = -2 up to 2.
        /// </summary>
        private void DrawGroundGrid()
        {
            int N = 16;
            double radius = gridWidth * 2.0 / N;
            double step = radius;
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Gl.glColor3ub(192, 192, 192);
            Gl.glLineWidth(1);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i <= N; i++)
            {
                switch (gridAxis)
                {
                    case 0:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - step * i);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - step * i);
                        break;
                    case 1:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - step * i);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - step * i);
                        break;
                    case 2:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y - step * i, grid_p0.z);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y - step * i, grid_p1.z);
                        break;
                }
            }
            Gl.glEnd();
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i <= N; i++)
            {
                switch (gridAxis)
                {
                    case 0:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y + radius * i, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x, grid_p2.y + radius * i, grid_p2.z);
                        break;
                    case 1:
                        Gl.glVertex3d(grid_p0.x + radius * i, grid_p0.y, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x + radius * i, grid_p2.y, grid_p2.z);
                        break;
                    case 2:
                        Gl.glVertex3d(grid_p0.x + radius * i, grid_p0.y, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x + radius * i, grid_p2.y, grid_p2.z);
                        break;

                }
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// This draws the graph in 2D pixel space, as used by Render2dScene. modelGraph must be
        /// set, since only its edge list is checked.
        /// </summary>
        public void DrawModelGraph()
        {
            if (modelGraph.graphEdges == null || modelGraph.graphEdges.Count == 0)
                return;
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            float radius = 6f;
            int N = 100;
            // This value is roughly 2π, so t covers a full circle in 100 steps and each node
            // appears as a filled disc of radius 6.
            float pi = 6.2832f;
            float dtheta = pi / N;
            Gl.glPointSize(2.0f);

            foreach (MeshComponent mc in modelGraph.meshComponents)
            {
                Point3 p = mc.boundingBox.center;
                Color c = colorMall[mc.colorIdx];

                // Node positions are looked up by componentIndex, for nodes and for both ends of
                // each edge alike.
                Vector2d n = modelGraph.nodePos[mc.componentIndex];

                Gl.glColor3ub(c.R, c.G, c.B);

                Gl.glBegin(Gl.GL_POLYGON);
                for (float t = 0; t < pi; t += dtheta)
                {
                    Gl.glVertex2d(n.x + radius * Math.Cos(t), n.y + radius * Math.Sin(t));
                }

                Gl.glEnd();

            }
            Color bc = Color.DimGray;
            Gl.glColor3ub(bc.R, bc.G, bc.B);
            Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < modelGraph.graphEdges.Count; i++)
            {

                MeshComponent u = modelGraph.graphEdges[i].conntectingNodes[0].meshComponent;
                MeshComponent v = modelGraph.graphEdges[i].conntectingNodes[1].meshComponent;

                Vector2d n = modelGraph.nodePos[u.componentIndex];
                Vector2d m = modelGraph.nodePos[v.componentIndex];

                Gl.glVertex2d(n.x, n.y);
                Gl.glVertex2d(m.x, m.y);
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Nodes are drawn as spheres at their component's bounding-box center, while edges run
        /// between the nodes' pos3D values. Tag 1 uses larger spheres (0.020 instead of 0.015) and
        /// thinner lines (2 instead of 4).
        /// </summary>
        public void DrawModelGraph3D(int tag)
        {
            if (modelGraph == null || modelGraph.graphEdges == null || modelGraph.graphEdges.Count == 0)
                return;
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            double radius = 0.015;
            if (tag == 1)
                radius = 0.020;
            Glu.GLUquadric u = Glu.gluNewQuadric();
            foreach (ModelGraphNode node in modelGraph.graphNodes)
            {
                Point3 p = node.meshComponent.boundingBox.center;
                // A negative nodeType is drawn with palette slot 0. Other values index the palette
                // directly.
                Color c = colorMall[node.nodeType < 0 ? 0 : node.nodeType];
                Gl.glColor3ub(c.R, c.G, c.B);
                Gl.glPushMatrix();
                Gl.glTranslated(p.pos.x, p.pos.y, p.pos.z);
                Glu.gluSphere(u, radius, 40, 40);
                Gl.glPopMatrix();
            }

            Glu.gluDeleteQuadric(u);

            Color cc = Color.Black;
            Gl.glColor3ub(cc.R, cc.G, cc.B);
            Gl.glLineWidth(4.0f);
            if (tag == 1)
                Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);

            ModelGraphEdge suggestedEdge = null;

            foreach (ModelGraphEdge edge in modelGraph.graphEdges)
            {
                ModelGraphNode currNode = edge.conntectingNodes[0];
                ModelGraphNode nextNode = edge.conntectingNodes[1];

                // && binds tighter than ||. Since suggestedEdge stays null, an edge is drawn red
                // exactly when its start is non-null, and black otherwise.
                if (suggestedEdge != null && edge == suggestedEdge || edge.start != null)
                {
                    Gl.glColor3ub(255, 0, 0);
                }
                else Gl.glColor3ub(cc.R, cc.G, cc.B);

                Gl.glVertex3d(currNode.pos3D.x, currNode.pos3D.y, currNode.pos3D.z);
                Gl.glVertex3d(nextNode.pos3D.x, nextNode.pos3D.y, nextNode.pos3D.z);
            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_LIGHTING);
        }
        /// <summary>
        /// This is the graph drawing used by Render3dGraph: a sphere at each node's pos3D, then one
        /// line per edge, gray for dummy edges and black otherwise.
        /// </summary>
        public void DrawMatchedModelGraph()
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            double radius = 0.015;

            List<ModelGraphNode> nodes = new List<ModelGraphNode>();

            Glu.GLUquadric u = Glu.gluNewQuadric();
            foreach (ModelGraphNode node in modelGraph.graphNodes)
            {
                // A nodeType of -1 is overwritten with 0 on the node itself, so the change
                // persists after drawing.
                if (node.nodeType == -1)
                    node.nodeType = 0;
                Color c = colorMall[node.nodeType];
                Gl.glColor3ub(c.R, c.G, c.B);
                Gl.glPushMatrix();
                Gl.glTranslated(node.pos3D.x, node.pos3D.y, node.pos3D.z);
                Glu.gluSphere(u, radius, 40, 40);
                Gl.glPopMatrix();
            }
            Glu.gluDeleteQuadric(u);

            Color cc = Color.Black;
            Gl.glColor3ub(cc.R, cc.G, cc.B);
            Gl.glLineWidth(1.0f);
            Gl.glBegin(Gl.GL_LINES);

            foreach (ModelGraphEdge edge in modelGraph.graphEdges)
            {
                ModelGraphNode currNode = edge.conntectingNodes[0];
                ModelGraphNode nextNode = edge.conntectingNodes[1];

                // An edge with a null endpoint is skipped, so the vertex calls below never
                // dereference it.
                if (currNode == null || nextNode == null)
                    continue;

                if (edge.isDummyEdge)
                {
                    Color cGray = Color.Gray;
                    Gl.glColor3ub(cGray.R,cGray.G,cGray.B);
                }
                else
                    Gl.glColor3ub(cc.R, cc.G, cc.B);

                Gl.glVertex3d(currNode.pos3D.x, currNode.pos3D.y, currNode.pos3D.z);
                Gl.glVertex3d(nextNode.pos3D.x, nextNode.pos3D.y, nextNode.pos3D.z);
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_LIGHTING);
        }
     }
   
}
