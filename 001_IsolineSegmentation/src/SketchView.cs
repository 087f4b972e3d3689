/*
 * Provides an OpenGL control where the user either sketches 2D strokes or rotates, pans and scales
 * the view with a trackball, and it can turn the current sketch into a shape query. Mouse handlers
 * feed stroke lists and the trackball, and OnPaint redraws everything from that state. Strokes are
 * stored in window pixels with a bottom-left origin and drawn under a temporary pixel projection,
 * so the trackball transform does not move them. FindSketchTopMatches reads the rendered frame
 * back into an image file. ComputeMatches then builds a cluster histogram from that image and
 * writes the five closest models into MeshView.topmatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Tao.OpenGl ;

using Tao.Platform.Windows;

using MyGeometry;
using System.Drawing;


namespace IsolineSegmentation
{
    public class SketchView : SimpleOpenGlControl
    {
        /// <summary>
        /// Set by the first OnPaint once the font display lists exist, so BuildFont runs only once.
        /// </summary>
        private bool initFont = false;
        /// <summary>
        /// First of the 128 consecutive display lists that BuildFont fills with bitmap glyphs for
        /// character codes 0 to 127.
        /// </summary>
        public uint fontBase=0;

        /// <summary>
        /// Shorter side of the control in pixels, set on resize. Pan input is divided by it so a
        /// pan drag is measured in units of that side.
        /// </summary>
        private double scaleRatio = 1;

        public interface IMeshDisplay
        {
            void Display();
            void SetData();
        }


        public enum EnumOperationMode
        {
            Viewing,
            Sketching
        };

        private EnumOperationMode currentMode = EnumOperationMode.Sketching;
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

        private Color pointColor = Color.Red;
        private Color lineColor = Color.Black;
        public int selectedFace = -1;
        /// <summary>
        /// Per-cluster counts of the last sketch, written by ComputeMatches.
        /// </summary>
        public int[] galif_histogram = null;

        /// <summary>
        /// Holds the transform of the drag in progress. The initial bounds are replaced by the real
        /// size in OnSizeChanged.
        /// </summary>
        private Trackball ball = new Trackball(100, 100);
        private Vector2d currMousePosition = new Vector2d();
        private Vector2d prevMousePosition = new Vector2d();
        private Vector2d mouseDownPosition = new Vector2d();
        private bool isMouseDown = false;
        /// <summary>
        /// Accumulated view transform. Each finished trackball drag is multiplied in from the left
        /// on mouse up.
        /// </summary>
        private Matrix4d currTransformation = Matrix4d.IdentityMatrix();

        /// <summary>
        /// Stroke currently being drawn. After mouse up the same list object is also held in
        /// allScreenStrokePoints until the next press starts a new list.
        /// </summary>
        private List<Vector2d> screenStrokePoints = null;
        private List<List<Vector2d>> allScreenStrokePoints = new List<List<Vector2d>>();
        private Color strokeColor = Color.Black;
        private List<Vector2d> screenCurvePoints = null;
        private bool useGLOrthoProjection = false;
        private OpenGLProjector glProjector = null;

        [DllImport("opengl32")]
        public static extern
            bool wglUseFontBitmaps(
                IntPtr hDC,
                [MarshalAs(UnmanagedType.U4)]uint first,
                [MarshalAs(UnmanagedType.U4)]uint count,
                [MarshalAs(UnmanagedType.U4)]uint listBase);

        [DllImport("GDI32.DLL", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(
                [In] IntPtr hDC,
                [In] IntPtr font);


        /// <summary>
        /// Needs a device context, which is why it is called from OnPaint with the paint's Graphics
        /// rather than from the constructor.
        /// </summary>
        private void BuildFont(PaintEventArgs pe)
        {
            IntPtr hDC = pe.Graphics.GetHdc() ;
            IntPtr font = IntPtr.Zero;
            IntPtr oldFont = IntPtr.Zero;
            
            System.Drawing.Font f = new System.Drawing.Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point, 0);
            fontBase = (uint) Gl.glGenLists(128);

            font = f.ToHfont() ;
            // The previous font is kept so it can be selected back before the device context is
            // released.
            oldFont = SelectObject(hDC, font) ;

            bool bError = wglUseFontBitmaps (hDC, 0, 128, fontBase) ;
            SelectObject (hDC, oldFont );
            pe.Graphics.ReleaseHdc(hDC) ;

            // wglUseFontBitmaps returns false on failure, so an exception is thrown only when the
            // glyph lists could not be built.
            if (!bError)
            {
                throw new Exception();
            }
        }

        public SketchView()
            : base()
        {
            // AutoMakeCurrent is set before InitializeContexts so the new GL context is current.
            // InitOpenGL must come after, because its GL calls need that context.
            InitializeComponent();
            AutoMakeCurrent = true;
            InitializeContexts();
            
            InitOpenGL();
        }

        public void FindSketchTopMatches()
        {
            string file = "d:\\tmp.jpg";
            // The sketch must be written to the file before ComputeMatches reads it back through
            // the feature extractor.
            GenerateSketchImage(file);
            ComputeMatches(file);
        }

        private void GenerateSketchImage(string file)
        {
            int w = this.Size.Width;
            int h = this.Size.Height;

            //width must be the multiple of 4
            w = w - w % 4;
            h = h - h % 4;

            // Repaints so the framebuffer holds the current strokes before the pixels are read
            // back.
            this.Refresh();
            this.Refresh() ;

            // Three bytes per pixel in BGR order. Trimming the width to a multiple of 4 makes each
            // 3*w byte row a multiple of 4 bytes, matching OpenGL's default 4-byte pack alignment,
            // so rows carry no padding. For example, a 643 pixel wide control is read as 640
            // pixels.
            byte[] scrPixelData = new byte[w * h * 3];

            Gl.glReadPixels(0, 0, w, h, //注意img大小
                Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, scrPixelData);


            Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> bm = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(w, h);
            bm.Bytes = scrPixelData;
            // OpenGL returns rows bottom-up while the image stores them top-down, hence the
            // vertical flip before saving.
            bm = bm.Flip(Emgu.CV.CvEnum.FLIP.VERTICAL);

            bm.Save(file);
        }

        ///Extracts the galif feature vector from the hand-drawn image
        ///Then retrieves the matches and show them on the UI
        unsafe public void ComputeMatches(string file)
        {
            // Passed to the extractor as one-element arrays through pointers. The counts are read
            // back from the arrays after the call rather than from these initial values.
            int[] npts = { 800 };
            int[] cellnbrs = { 64 };
            float[] galifs = new float[npts[0] * cellnbrs[0]];
            // The extractor takes a null-terminated wide-character path, so a terminator is
            // appended before pinning.
            char[] cch = (file + "\0").ToCharArray();

            fixed (char* c = cch)
            {
                fixed (float* p = galifs )
                {
                    fixed (int* np = npts, cp = cellnbrs)
                    {
                        Galif_Extractor_CSharp.GalifExtractor ge = new Galif_Extractor_CSharp.GalifExtractor();
                        ge.Execute(c, p, np, cp);
                    }
                }
            }

            int pntnbrs = npts[0];
            int cellnbr = cellnbrs[0];

            // Cluster centres and model vocabularies come from MeshView and must be loaded before
            // this runs. Each centre needs at least cellnbr values.
            float[][] kmeanscntrs = MeshView.kmeanscntrs;
            int kmeansnbr = kmeanscntrs.Length;
            // One bin per cluster centre, indexed by the centre index j.
            int[] hists = new int[kmeansnbr];
            //for each galif compute its hist based on the kmeans result
            for (int i = 0; i < pntnbrs; i++)
            {
                int cur_hist_idx = -1;
                int startpos = i * cellnbr;
                // Starting bound for the nearest-centre search. A feature whose squared distance
                // to every centre is 1e8 or more keeps index -1 and is not counted.
                float sqrdist_max = 100000000;

                for (int j = 0; j < kmeansnbr; j++)
                {
                    float[] cur_kmeanscntr = kmeanscntrs[j];
                    float sqrdist_tmp = 0;
                    for (int k = 0; k < cellnbr; k++)
                    {
                        float diff_tmp = galifs[startpos + k] - cur_kmeanscntr[k];
                        sqrdist_tmp += diff_tmp * diff_tmp;
                    }
                    // Strict comparison, so on a tie the lower centre index wins.
                    if (sqrdist_tmp < sqrdist_max)
                    {
                        sqrdist_max = sqrdist_tmp;
                        cur_hist_idx = j;
                    }
                }//for each kmeans center

                if (cur_hist_idx != -1)
                {
                    hists[cur_hist_idx]++;
                }
            }//for each vector
            galif_histogram = hists;

            // One histogram per model, with the same length and order as hists.
            int[][] vocabulary = MeshView.vocabulary;
            int modelnbr = vocabulary.Length;
            List<int> cur_selectedindices = new List<int>();

            // Greedy top-5 retrieval: each round takes the not-yet-chosen model with the smallest
            // squared histogram difference. The result is therefore sorted from closest to
            // farthest. It holds fewer than five entries when there are fewer models.
            int retrieve_nbr = 5;

            for (int i = 0; i < retrieve_nbr; i++)
            {
                int cur_best_idx = -1;
                int cur_best_diff = int.MaxValue;
                for (int j = 0; j < modelnbr; j++)
                {
                    if ( cur_selectedindices.Contains(j)) continue;
                    int sqrdiff_tmp = 0;
                    int[] cur_vocab = vocabulary[j];
                    for (int k = 0; k < kmeansnbr; k++)
                    {
                        // Example: model [1,1,1] against sketch [2,0,1] gives 1 + 1 + 0 = 2.
                        int diff_tmp = cur_vocab[k] - hists[k];
                        sqrdiff_tmp += diff_tmp * diff_tmp;
                    }
                    if (sqrdiff_tmp < cur_best_diff)
                    {
                        cur_best_diff = sqrdiff_tmp;
                        cur_best_idx = j;
                    }
                }
                //found the best model
                if (cur_best_idx != -1)
                {
                    cur_selectedindices.Add(cur_best_idx);
                }

            }//for each retrieved shape

            MeshView.topmatches = cur_selectedindices.ToArray();
        }

        public void SetMainStrokeColor(Color c)
        {
            strokeColor = c;
        }

        public void ClearStrokes()
        {
            allScreenStrokePoints.Clear();
            // screenStrokePoints is also the last entry of allScreenStrokePoints after a mouse up,
            // so clearing it empties that shared list as well.
            if (screenStrokePoints != null)
            {
                screenStrokePoints.Clear();
            }
            this.Refresh();
        }

        //  Gl.gl... , basic functions
        private void InitializeComponent()
        {
            SuspendLayout();
            ResumeLayout(false);
        }

        protected override void OnSizeChanged( EventArgs e)
        {
            base.OnSizeChanged(e);
            Size s = this.Size;
            // A zero-size control, such as a minimised window, would make scaleRatio zero and
            // break pan scaling, so the update is skipped.
            if (s.Width == 0 || s.Height == 0) return;

            // For example, an 800x600 control gives 600.
            this.scaleRatio = s.Width > s.Height ? s.Height : s.Width;

            ball.SetBounds(s.Width * 1.0, s.Height * 1.0);
            this.Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            currMousePosition.x = (double)e.X;
            // Window Y grows downward. Flipping it gives the bottom-left origin that DrawStroke's
            // gluOrtho2D(0, Width, 0, Height) projection expects.
            currMousePosition.y = (double)(this.Height - e.Y);
            mouseDownPosition = currMousePosition;
            isMouseDown = true;

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    {
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                {
                                    ball.Click(currMousePosition, Trackball.MotionType.Rotation);
                                    break;
                                }
                            case MouseButtons.Middle:
                                {
                                    // Pan uses positions divided by scaleRatio, and OnMouseMove
                                    // divides the middle-button drag the same way, so both points
                                    // are in matching units.
                                    ball.Click(currMousePosition / scaleRatio, Trackball.MotionType.Pan);
                                    break;
                                }
                            case MouseButtons.Right:
                                {
                                    ball.Click(currMousePosition, Trackball.MotionType.Scale);
                                    break;
                                }
                        }
                    }
                    break;
                case EnumOperationMode.Sketching:
                    {
                        if (e.Button == MouseButtons.Left)
                        {
                            // Each left press starts a new list, so earlier strokes in
                            // allScreenStrokePoints are not modified.
                            screenStrokePoints = new List<Vector2d>();
                            screenStrokePoints.Add(currMousePosition);
                            prevMousePosition.x = currMousePosition.x;
                            prevMousePosition.y = currMousePosition.y;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            currMousePosition.x = (double)e.X;
            currMousePosition.y = (double)(this.Height - e.Y);

            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    {
                        // Moves without a press are ignored so the trackball only updates between
                        // Click and the mouse up.
                        if (isMouseDown == false) break;
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                {
                                    ball.Drag(currMousePosition);
                                    break;
                                }
                            case MouseButtons.Middle:
                                {
                                    ball.Drag(currMousePosition / this.scaleRatio);
                                    break;
                                }
                            case MouseButtons.Right:
                                {
                                    ball.Drag(currMousePosition);
                                    break;
                                }
                        }
                        this.Refresh();
                    }
                    break;
                case EnumOperationMode.Sketching:
                    {
                        if (e.Button == MouseButtons.Left)
                        {
                            const double moveThres = 2;
                            // A point is kept only when it is more than 2 pixels from the last
                            // kept point. This thins out the samples from a slow drag.
                            if ((currMousePosition - prevMousePosition).Length() > moveThres)
                            {
                                screenStrokePoints.Add(currMousePosition);
                                prevMousePosition.x = currMousePosition.x;
                                prevMousePosition.y = currMousePosition.y;
                            }
                            this.Refresh();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            currMousePosition.x = (double)e.X;
            currMousePosition.y = (double)(this.Height - e.Y);
            this.isMouseDown = false;



            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    {
                        // When the release position compares equal to the press position, nothing
                        // is folded into currTransformation and ball.End is not called.
                        if (currMousePosition == mouseDownPosition)
                        {
                            return;
                        }
                        // The finished drag is applied on the left of the accumulated transform,
                        // then the trackball is reset so OnPaint does not apply it twice.
                        Matrix4d incT = this.ball.GetMatrix();
                        this.currTransformation = incT * (this.currTransformation);

                        this.ball.End();
                        this.Refresh();
                    }
                    break;
                case EnumOperationMode.Sketching:
                    {
                        //only accept left mouse button
                        if (e.Button == MouseButtons.Left)
                        {
                            //add current stroke into collection
                            allScreenStrokePoints.Add(screenStrokePoints);
                            this.Refresh();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this.initFont)
            {
                // Built lazily because it needs the device context that only the paint arguments
                // provide.
                this.BuildFont(e);
                this.initFont = true;
            }

            Color bkc = System.Drawing.SystemColors.Control;

            if (this.DesignMode == true)
            {
                base.OnPaint(e);
                return;
            }

            this.MakeCurrent();

            InitMatrix();

            // Combines the drag in progress with the accumulated transform, so the view follows
            // the mouse before the drag is committed on mouse up.
            Matrix4d ball_mat = this.ball.GetMatrix() * this.currTransformation;

            Gl.glClearColor(1.0f, 1.0f, 1.0f, 0.0f);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);

            if (useGLOrthoProjection == false)
            {
                Gl.glPushMatrix();
                // OpenGL reads the 16 values column-major, hence the transpose. Multiplying keeps
                // the gluLookAt camera from InitMatrix, and the push/pop around it restores that
                // camera afterwards.
                Gl.glMultMatrixd(ball_mat.Transpose().ToArray());
                
            }
            else
            {
                // In the orthographic path InitMatrix_Ortho has already loaded identity, so the
                // matrix is loaded directly without a push.
                Gl.glLoadMatrixd(ball_mat.Transpose().ToArray());
            }

            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);

            DrawStrokes();

            if (useGLOrthoProjection == false)
            {
                Gl.glPopMatrix();
            }

            SwapBuffers();


        }

        public void ObtainGLProjector()
        {
            if (useGLOrthoProjection == false)
            {
                Gl.glPushMatrix();


                // The same combined matrix as OnPaint is applied while the projector is
                // constructed, so a projector that reads the GL matrices sees the current view.
                // The pop afterwards restores the stack.
                Matrix4d ball_mat = this.ball.GetMatrix() * this.currTransformation;
                Gl.glMultMatrixd(ball_mat.Transpose().ToArray());


                glProjector = new OpenGLProjector();

                Gl.glPopMatrix();
            }
            else
            {
                glProjector = new OpenGLProjector(); 
            }
        }

        private void InitOpenGL()
        {
            Color bkc = System.Drawing.SystemColors.Control;
            Gl.glClearColor(Convert.ToSingle(bkc.R) / 255, Convert.ToSingle(bkc.G) / 255, Convert.ToSingle(bkc.B) / 255, Convert.ToSingle(0));

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glClearDepth(1.0);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LEQUAL);
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glPolygonOffset(1.0f, 1.0f);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_BLEND);


            float[] light_position = { 1.0f, 1.0f, 1.0f, 0.0f };
            float[] light_color = { 0.7f, 0.7f, 0.7f, 1.0f };

            float[] material_color = { 0.5f, 0.5f, 0.5f, 1.0f };

            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, light_position);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, light_color);
            Gl.glEnable(Gl.GL_LIGHT0);

            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            Gl.glColorMaterial(Gl.GL_FRONT, Gl.GL_DIFFUSE);
            Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_SPECULAR, material_color);

            Gl.glMateriali(Gl.GL_FRONT, Gl.GL_SHININESS, 128);
            // This overrides the clear colour set above. OnPaint sets its own clear colour before
            // each clear anyway.
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            // OnPaint resets the projection through InitMatrix on every frame, so this unit
            // orthographic projection only holds until the first paint.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glOrtho(0.0, 1.0, 0.0, 1.0, -1.0, 1.0);
        }

        private void InitMatrix_Ortho()
        {
            Size sz = this.Size;
            double width = sz.Width;
            double height = sz.Height;

            Gl.glViewport(0, 0, sz.Width, sz.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            // The shorter side spans one unit and the longer side is widened to keep the aspect
            // ratio. For example, 800x600 gives r = 800/600/2 ≈ 0.667, so x runs from -0.667 to
            // 0.667 and y from -0.5 to 0.5.
            if (width > height)
            {
                double r = width / height / 2.0;
                Gl.glOrtho(-r, r, -0.5, 0.5, -100.0, 100.0);
            }
            else
            {
                double r = height / width / 2.0;
                Gl.glOrtho(-0.5, 0.5, -r, r, -100.0, 100.0);
            }
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }

        private void InitMatrix()
        {
            if (this.useGLOrthoProjection )
            {
                InitMatrix_Ortho();
                return;
            }
           
            double width, height;
            width = this.Size.Width;
            height = this.Size.Height;

            Gl.glViewport(0, 0, this.Size.Width, this.Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // 60 degree vertical field of view with the window's aspect ratio. The camera then
            // sits at z = 1 looking at the origin with Y up.
            Glu.gluPerspective(60.0, width / height, 0.01, 100.0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Glu.gluLookAt(0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 0.0, 1.0, 0.0);
        }
        //  Gl.gl... , basic functions

        private void DrawStrokes()
        {
            // The stroke in progress is drawn in the chosen colour. Finished strokes and the
            // fitted curve are drawn in black.
            DrawStroke(screenStrokePoints, strokeColor);
            foreach (List<Vector2d> screenpts in allScreenStrokePoints)
            {
                DrawStroke(screenpts, Color.Black);
            }
            DrawStroke(screenCurvePoints, Color.Black);
        }

        //Set 2D projection -> Draw -> Revert 3D projection
        private void DrawStroke(List<Vector2d> stroke, Color c)
        {
            // A stroke with a single point draws nothing as a line strip but still shows as one
            // point.
            if (stroke == null) return;
            if (stroke.Count < 1) return;

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // Both matrices are replaced by a pixel-space projection so stroke coordinates map
            // straight to window pixels, whatever the trackball state.
            Glu.gluOrtho2D(0, (double)this.Width, 0, (double)this.Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            // Culling and depth testing are turned off so strokes are drawn over anything already
            // rendered. Both are enabled again below, since InitOpenGL turns them on.
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(3f);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glBegin(Gl.GL_LINE_STRIP);
            foreach (Vector2d p in stroke)
            {
                Gl.glVertex2d(p.x, p.y);
            }
            Gl.glEnd();
            Gl.glPointSize(3.0f);
            // Drawing a point at every vertex marks each kept sample along the line.
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector2d p in stroke)
            {
                Gl.glVertex2d(p.x, p.y);
            }
            Gl.glEnd();
            // Line width and smoothing are reset so later drawing does not inherit the stroke
            // settings.
            Gl.glLineWidth(1f);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            // Pops are done in the same matrix modes as the pushes so each stack is restored to
            // its state before the call.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }


        public delegate void OnPickingHandler(object sender, int index);

        /// <summary>
        /// Result is stored in screenCurvePoints, which DrawStrokes renders in black.
        /// </summary>
        private void GetCubicSplineFromStroke(List<Vector2d> screenPoints)
        {
            int N = screenPoints.Count;

            Vector2d[] tmpPoints = new Vector2d[N];
            for (int i = 0; i < N; i++)
            {
                tmpPoints[i] = new Vector2d(screenPoints[i].x, screenPoints[i].y);
            }

            // Single smoothing pass, done in place. Each interior point becomes the average of its
            // left neighbour, already smoothed, and its original right neighbour. The endpoints
            // stay fixed.
            for (int k = 0; k < 1; k++)
            {
                for (int i = 1; i < N - 1; i++)
                {
                    tmpPoints[i] = (tmpPoints[i - 1] + tmpPoints[i + 1]) / 2;
                }
            }

            int downsampleN = 4;
            int currentN = screenPoints.Count;
            // Tries sampling steps 4, 3, 2, 1 and stops at the first step that gives at least five
            // control points. For example, 21 points stop at step 4 with (20/4)+1 = 6 points,
            // while 9 points reach step 2 with 5 points.
            for(;downsampleN > 0; downsampleN--)
            {
                currentN = (screenPoints.Count - 1) / downsampleN + 1;
                if (currentN >= 5) break;
            }
            Vector2d[] ctrlPoints = new Vector2d[currentN];
            int i_ref = 0, i_ctrl = 0;
            // Takes every downsampleN-th smoothed point starting from the first.
            while (i_ref < screenPoints.Count)
            {
                ctrlPoints[i_ctrl] = tmpPoints[i_ref];
                i_ref += downsampleN;
                i_ctrl++;
            }
            // Forces the last control point to be the stroke's final point, so the curve ends
            // where the stroke ends even when the step does not land on it.
            ctrlPoints[ctrlPoints.Length - 1] = tmpPoints[tmpPoints.Length - 1];

            //fitting cubic splines
            CubicSplineFitter2d cspline = new CubicSplineFitter2d(ctrlPoints);
            // The argument 10 is passed to the fitter's GetCurvePoints, and the returned points
            // replace screenCurvePoints.
            Vector2d[] pts = cspline.GetCurvePoints(10);
            screenCurvePoints = pts.ToList();
        }
    }
}
