// Stand-in for Tao.Platform.Windows.SimpleOpenGlControl (Tao Framework). Debian's copy is WGL-only and exits the
// process on Linux, so this one gives the control a GLX context on its own X window under Mono's Windows Forms
// (XplatUIX11). It holds only the members this program calls.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tao.OpenGl;

namespace Tao.Platform.Windows
{
    /// <summary>
    /// A user control that renders with OpenGL. Its X window is created with a GLX visual (the statics
    /// <c>CustomVisual</c> and <c>CustomColormap</c> of Mono's XplatUIX11 are set while the handle is created), and
    /// <see cref="InitializeContexts"/> creates a GLX context for it on Mono's own X display.
    /// </summary>
    public class SimpleOpenGlControl : UserControl
    {
        #region GLX and Xlib

        private const string LibGL = "libGL.so.1";
        private const string LibX11 = "libX11.so.6";

        private const int GLX_RGBA = 4;
        private const int GLX_DOUBLEBUFFER = 5;
        private const int GLX_RED_SIZE = 8;
        private const int GLX_GREEN_SIZE = 9;
        private const int GLX_BLUE_SIZE = 10;
        private const int GLX_DEPTH_SIZE = 12;
        private const int GLX_STENCIL_SIZE = 13;
        private const int GLX_ACCUM_RED_SIZE = 14;
        private const int GLX_ACCUM_GREEN_SIZE = 15;
        private const int GLX_ACCUM_BLUE_SIZE = 16;
        private const int None = 0;
        private const int AllocNone = 0;

        [DllImport(LibGL)] private static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attribList);
        [DllImport(LibGL)] private static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);
        [DllImport(LibGL)] private static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
        [DllImport(LibGL)] private static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);
        [DllImport(LibGL)] private static extern void glXDestroyContext(IntPtr display, IntPtr context);
        [DllImport(LibGL)] private static extern IntPtr glXGetCurrentContext();
        [DllImport(LibX11)] private static extern IntPtr XCreateColormap(IntPtr display, IntPtr window, IntPtr visual, int alloc);
        [DllImport(LibX11)] private static extern int XFree(IntPtr data);

        #endregion

        #region Mono's X11 driver

        private static Type xplatUIX11;
        private static IntPtr display;
        private static int screen;
        private static IntPtr rootWindow;

        /// <summary>Reads the display, screen and root window of Mono's X11 driver (once).</summary>
        private static void GetDisplay()
        {
            if (display != IntPtr.Zero)
                return;
            Assembly swf = typeof(Control).Assembly;
            // The driver is created by the static constructor of XplatUI; it must have run before its X display is read.
            Type xplatUI = swf.GetType("System.Windows.Forms.XplatUI");
            if (xplatUI != null)
                RuntimeHelpers.RunClassConstructor(xplatUI.TypeHandle);
            xplatUIX11 = swf.GetType("System.Windows.Forms.XplatUIX11");
            if (xplatUIX11 == null)
                throw new PlatformNotSupportedException("SimpleOpenGlControl needs Mono's X11 Windows Forms driver (XplatUIX11).");
            display = (IntPtr)GetDriverStatic("DisplayHandle");
            screen = (int)GetDriverStatic("ScreenNo");
            rootWindow = (IntPtr)GetDriverStatic("RootWindow");
            if (display == IntPtr.Zero)
                throw new InvalidOperationException("Mono's X11 Windows Forms driver has no X display open.");
        }

        private static FieldInfo DriverField(string name)
        {
            FieldInfo f = xplatUIX11.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (f == null)
                throw new MissingFieldException("System.Windows.Forms.XplatUIX11", name);
            return f;
        }

        private static object GetDriverStatic(string name) { return DriverField(name).GetValue(null); }

        private static void SetDriverStatic(string name, object value) { DriverField(name).SetValue(null, value); }

        #endregion

        private int accumBits = 0;
        private int colorBits = 32;
        private int depthBits = 16;
        private int stencilBits = 0;
        private bool autoCheckErrors = false;
        private bool autoFinish = false;
        private bool autoMakeCurrent = true;
        private bool autoSwapBuffers = true;

        private IntPtr visualInfo = IntPtr.Zero;   // XVisualInfo* from glXChooseVisual (kept for glXCreateContext)
        private IntPtr visual = IntPtr.Zero;       // its Visual*
        private IntPtr colormap = IntPtr.Zero;
        private bool doubleBuffered = true;
        private IntPtr context = IntPtr.Zero;

        public SimpleOpenGlControl()
        {
            // Everything is drawn by OpenGL: no background erase and no Windows Forms back buffer over the GL image.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, false);
        }

        #region Properties

        /// <summary>Bits of the accumulation buffer (all channels).</summary>
        [DefaultValue(0)]
        public int AccumBits { get { return accumBits; } set { accumBits = value; } }

        /// <summary>Bits of the colour buffer (without alpha, as in a Windows pixel format).</summary>
        [DefaultValue(32)]
        public int ColorBits { get { return colorBits; } set { colorBits = value; } }

        /// <summary>Bits of the depth buffer.</summary>
        [DefaultValue(16)]
        public int DepthBits { get { return depthBits; } set { depthBits = value; } }

        /// <summary>Bits of the stencil buffer.</summary>
        [DefaultValue(0)]
        public int StencilBits { get { return stencilBits; } set { stencilBits = value; } }

        /// <summary>Whether OnPaint reports OpenGL errors (to standard error) after painting.</summary>
        [DefaultValue(false)]
        public bool AutoCheckErrors { get { return autoCheckErrors; } set { autoCheckErrors = value; } }

        /// <summary>Whether OnPaint calls glFinish after painting.</summary>
        [DefaultValue(false)]
        public bool AutoFinish { get { return autoFinish; } set { autoFinish = value; } }

        /// <summary>Whether OnPaint makes the context current before painting.</summary>
        [DefaultValue(true)]
        public bool AutoMakeCurrent { get { return autoMakeCurrent; } set { autoMakeCurrent = value; } }

        /// <summary>Whether OnPaint swaps the buffers after painting.</summary>
        [DefaultValue(true)]
        public bool AutoSwapBuffers { get { return autoSwapBuffers; } set { autoSwapBuffers = value; } }

        #endregion

        #region Visual and window

        /// <summary>Chooses the GLX visual (RGBA, double buffer, the bits asked for) and its colormap, once.</summary>
        private void ChooseVisual()
        {
            if (visualInfo != IntPtr.Zero)
                return;
            GetDisplay();
            int rgb = Math.Max(1, Math.Min(8, colorBits / 3));
            int accum = accumBits > 0 ? Math.Max(1, Math.Min(16, accumBits / 4)) : 0;
            int[][] tries = {
                Attributes(rgb, Math.Max(depthBits, 24), stencilBits, accum, true),
                Attributes(rgb, depthBits, stencilBits, accum, true),
                Attributes(1, 16, 0, 0, true),
                Attributes(1, 16, 0, 0, false),
            };
            for (int i = 0; i < tries.Length && visualInfo == IntPtr.Zero; i++) {
                visualInfo = glXChooseVisual(display, screen, tries[i]);
                doubleBuffered = i < 3;
            }
            if (visualInfo == IntPtr.Zero)
                throw new InvalidOperationException("glXChooseVisual found no RGBA visual on the X display.");
            // XVisualInfo starts with Visual* visual; VisualID visualid; int screen; int depth; ...
            visual = Marshal.ReadIntPtr(visualInfo, 0);
            colormap = XCreateColormap(display, rootWindow, visual, AllocNone);
        }

        private static int[] Attributes(int rgb, int depth, int stencil, int accum, bool doubleBuffer)
        {
            var a = new System.Collections.Generic.List<int> {
                GLX_RGBA, GLX_RED_SIZE, rgb, GLX_GREEN_SIZE, rgb, GLX_BLUE_SIZE, rgb, GLX_DEPTH_SIZE, depth };
            if (doubleBuffer) a.Add(GLX_DOUBLEBUFFER);
            if (stencil > 0) { a.Add(GLX_STENCIL_SIZE); a.Add(stencil); }
            if (accum > 0) {
                a.Add(GLX_ACCUM_RED_SIZE); a.Add(accum);
                a.Add(GLX_ACCUM_GREEN_SIZE); a.Add(accum);
                a.Add(GLX_ACCUM_BLUE_SIZE); a.Add(accum);
            }
            a.Add(None);
            return a.ToArray();
        }

        /// <summary>
        /// The X window is created with the GLX visual: XplatUIX11 creates a window's client X window with its statics
        /// CustomVisual and CustomColormap when both are set, so they are set for this window's creation only.
        /// </summary>
        protected override void CreateHandle()
        {
            ChooseVisual();
            object oldVisual = GetDriverStatic("CustomVisual");
            object oldColormap = GetDriverStatic("CustomColormap");
            SetDriverStatic("CustomVisual", visual);
            SetDriverStatic("CustomColormap", colormap);
            try {
                base.CreateHandle();
            }
            finally {
                SetDriverStatic("CustomVisual", oldVisual);
                SetDriverStatic("CustomColormap", oldColormap);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // The context must not stay bound to an X window that is going away; it is bound again by MakeCurrent.
            if (context != IntPtr.Zero && glXGetCurrentContext() == context)
                glXMakeCurrent(display, IntPtr.Zero, IntPtr.Zero);
            base.OnHandleDestroyed(e);
        }

        #endregion

        #region Contexts

        /// <summary>Creates the control's X window (if not yet) and its GLX context, and makes the context current.</summary>
        public void InitializeContexts()
        {
            if (context != IntPtr.Zero)
                return;
            ChooseVisual();
            IntPtr handle = Handle;   // creates the X window with the GLX visual
            context = glXCreateContext(display, visualInfo, IntPtr.Zero, true);
            if (context == IntPtr.Zero)
                context = glXCreateContext(display, visualInfo, IntPtr.Zero, false);
            if (context == IntPtr.Zero)
                throw new InvalidOperationException("glXCreateContext could not create an OpenGL context.");
            MakeCurrent();
        }

        /// <summary>Makes the control's context current on its X window.</summary>
        public void MakeCurrent()
        {
            if (context == IntPtr.Zero || !IsHandleCreated)
                return;
            if (!glXMakeCurrent(display, Handle, context))
                throw new InvalidOperationException("glXMakeCurrent could not activate the OpenGL context.");
        }

        /// <summary>Shows the back buffer (glFlush when the visual has a single buffer).</summary>
        public void SwapBuffers()
        {
            if (context == IntPtr.Zero || !IsHandleCreated)
                return;
            if (doubleBuffered)
                glXSwapBuffers(display, Handle);
            else
                Gl.glFlush();
        }

        /// <summary>Releases and destroys the control's GLX context.</summary>
        public void DestroyContexts()
        {
            if (context != IntPtr.Zero) {
                if (glXGetCurrentContext() == context)
                    glXMakeCurrent(display, IntPtr.Zero, IntPtr.Zero);
                glXDestroyContext(display, context);
                context = IntPtr.Zero;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Xlib calls are made on the Windows Forms thread only, not from the finalizer.
            if (disposing)
                DestroyContexts();
            base.Dispose(disposing);
            if (disposing && visualInfo != IntPtr.Zero) {
                XFree(visualInfo);
                visualInfo = IntPtr.Zero;
            }
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode || context == IntPtr.Zero) {
                base.OnPaint(e);
                return;
            }
            if (autoMakeCurrent)
                MakeCurrent();
            base.OnPaint(e);
            if (autoFinish)
                Gl.glFinish();
            if (autoCheckErrors) {
                for (int error = Gl.glGetError(), n = 0; error != Gl.GL_NO_ERROR && n < 32; error = Gl.glGetError(), n++)
                    Console.Error.WriteLine("SimpleOpenGlControl: OpenGL error 0x" + error.ToString("X4"));
            }
            if (autoSwapBuffers)
                SwapBuffers();
        }
    }
}
