using Tao.OpenGl;

namespace MyGeometry
{
    /// <summary>
    /// Captures the current OpenGL modelview and projection matrices, viewport and depth buffer,
    /// and maps between world and window coordinates (x, y in pixels, z the depth in 0..1).
    /// </summary>
    public class OpenGLProjector
    {
        private double[] modelView = new double[16];
        private double[] projection = new double[16];
        private int[] viewport = new int[4];
        private float[] depthBuffer;

        public OpenGLProjector()
        {
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelView);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            depthBuffer = new float[viewport[2] * viewport[3]];
            Gl.glReadPixels(viewport[0], viewport[1], viewport[2], viewport[3], Gl.GL_DEPTH_COMPONENT, Gl.GL_FLOAT, depthBuffer);
        }

        public Vector3d Project(Vector3d p)
        {
            double x, y, z;
            Glu.gluProject(p.x, p.y, p.z, modelView, projection, viewport, out x, out y, out z);
            return new Vector3d(x, y, z);
        }

        public Vector3d Project(double[] arr, int index)
        {
            return Project(new Vector3d(arr, index));
        }

        public Vector3d UnProject(Vector3d p)
        {
            double x, y, z;
            Glu.gluUnProject(p.x, p.y, p.z, modelView, projection, viewport, out x, out y, out z);
            return new Vector3d(x, y, z);
        }

        /// <summary>
        /// The depth at window pixel (x, y); outside the viewport, the far plane.
        /// </summary>
        public double GetDepthValue(int x, int y)
        {
            x -= viewport[0];
            y -= viewport[1];
            if (x < 0 || y < 0 || x >= viewport[2] || y >= viewport[3])
                return 1;
            return depthBuffer[y * viewport[2] + x];
        }
    }
}
