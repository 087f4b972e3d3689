/*
 * Loads an image file into a bitmap, uploads it as a 2D OpenGL texture and draws it on a quad
 * sized in image pixels. Load must run first, with a current GL context, because it creates the
 * texture id that draw binds. Before Load, draw returns without drawing.
 */
using MyGeometry;
using Tao.OpenGl;
using System.Drawing;

namespace SmartArrangement
{
    public class TextureImage
    {
        public void Load(string file)
        {
            image = new Bitmap(file);

            CreateGLTxture();
        }
        /// <summary>
        /// Width and Height read the bitmap, so they are valid only after Load.
        /// </summary>
        public double Width
        {
            get { return image.Width; }
        }
        public double Height
        {
            get { return image.Height; }
        }
        public uint[] textureid = null;
        private void CreateGLTxture()
        {
            byte[] texture = Image2Texture(image);
            textureid = new uint[1];
            Gl.glGenTextures(1, textureid);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureid[0]);
            // Internal format 4 channels, with the data read as GL_RGBA at 4 bytes a pixel.
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, 4, image.Width, image.Height, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, texture);
            
            // Linear filtering without mipmaps means only level 0 has to be uploaded, and clamping
            // stops edge texels from wrapping to the opposite side.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER,Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);                        
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_R, Gl.GL_CLAMP_TO_EDGE);
        }
        public void draw()
        {
            if (image == null) return;
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            // GL_BLEND mixes the texture with the current colour and the texture environment
            // colour instead of replacing them.
            Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_BLEND);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureid[0]);
            Gl.glBegin(Gl.GL_QUADS);
            // Texture (0,0) maps to vertex (0,0), so the first uploaded row, which is the bitmap's
            // top row, lies along y = 0.
            Gl.glTexCoord2d(0, 0);
            Gl.glVertex2d(0, 0);           
            Gl.glTexCoord2d(1, 0);
            Gl.glVertex2d(image.Width, 0);
            Gl.glTexCoord2d(1, 1);
            Gl.glVertex2d(image.Width, image.Height);
            Gl.glTexCoord2d(0, 1);
            Gl.glVertex2d(0, image.Height);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_TEXTURE_2D);
        }
        private byte[] Image2Texture(Bitmap image)
        {
            int w = image.Width;
            int h = image.Height;
            // Pixels are stored row by row at (j * w + i) * 4, with the fourth byte fully opaque.
            byte[] texture = new byte[(w+1) * (h+1) * imgchannel];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    // For example, with w = 100 the pixel at i = 3, j = 2 starts at byte (2 * 100
                    // + 3) * 4 = 812.
                    int index = (j * w + i) * imgchannel;
                    Color color = image.GetPixel(i, j);
                    texture[index] = color.R;
                    texture[index+1] = color.G;
                    texture[index+2] = color.B;
                    texture[index+3] = 255;
                }
            }
            return texture;
        }
        private Bitmap image = null;
        int imgchannel = 4;
    }
}
