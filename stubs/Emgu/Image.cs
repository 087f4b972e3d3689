// Stand-in for Emgu.CV (2.x API): Image<TColor, TDepth> over a managed pixel buffer and System.Drawing,
// holding only the members this program calls. Only Image<Bgr, byte> is supported (the only kind it uses).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    /// <summary>
    /// An image of 3-channel bytes in B, G, R order, rows top to bottom, packed (stride = 3 * width).
    /// A region of interest (set by <see cref="CvInvoke.cvSetImageROI{TColor, TDepth}"/>) limits
    /// Width, Height, the indexer and every operation to that region, as in Emgu.
    /// </summary>
    public class Image<TColor, TDepth> where TColor : struct where TDepth : struct
    {
        private const int Channels = 3;
        private byte[] _data;
        private int _fullWidth;
        private int _fullHeight;
        private Rectangle _roi;

        /// <summary>A black image of the given size.</summary>
        public Image(int width, int height)
        {
            CheckKind();
            if (width <= 0 || height <= 0)
                throw new ArgumentException("Image size must be positive: " + width + "x" + height);
            Allocate(width, height);
        }

        /// <summary>
        /// Loads an image file (any format System.Drawing reads) as 8-bit BGR. The file is opened through
        /// System.IO (not handed to libgdiplus by name) so that Mono's MONO_IOMAP applies to the path.
        /// </summary>
        public Image(string fileName)
        {
            CheckKind();
            using (var stream = File.OpenRead(fileName))
            using (var loaded = new Bitmap(stream))
            using (var bmp = new Bitmap(loaded.Width, loaded.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawImage(loaded, new Rectangle(0, 0, bmp.Width, bmp.Height));
                }
                Allocate(bmp.Width, bmp.Height);
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                                             ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    int rowBytes = _fullWidth * Channels;
                    for (int y = 0; y < _fullHeight; y++)
                        Marshal.Copy(IntPtr.Add(bd.Scan0, y * bd.Stride), _data, y * rowBytes, rowBytes);
                }
                finally
                {
                    bmp.UnlockBits(bd);
                }
            }
        }

        /// <summary>Width of the image (of its region of interest when one is set).</summary>
        public int Width { get { return _roi.Width; } }

        /// <summary>Height of the image (of its region of interest when one is set).</summary>
        public int Height { get { return _roi.Height; } }

        /// <summary>
        /// The raw pixel bytes of the whole image, B, G, R per pixel, rows top to bottom, 3 * Width
        /// bytes a row. Setting copies the given bytes in (as many as fit).
        /// </summary>
        public byte[] Bytes
        {
            get { return (byte[])_data.Clone(); }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                Array.Copy(value, _data, Math.Min(value.Length, _data.Length));
            }
        }

        /// <summary>The colour at the given row and column.</summary>
        public TColor this[int row, int col]
        {
            get
            {
                int o = Offset(row, col);
                object c = new Bgr(_data[o], _data[o + 1], _data[o + 2]);
                return (TColor)c;
            }
        }

        /// <summary>Sets every pixel to the given colour.</summary>
        public void SetValue(TColor color)
        {
            Bgr c = (Bgr)(object)color;
            byte b = ToByte(c.Blue), g = ToByte(c.Green), r = ToByte(c.Red);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int o = Offset(y, x);
                    _data[o] = b;
                    _data[o + 1] = g;
                    _data[o + 2] = r;
                }
            }
        }

        /// <summary>A new image holding this one flipped; this image is left as it is.</summary>
        public Image<TColor, TDepth> Flip(FLIP flipType)
        {
            if (flipType != FLIP.VERTICAL)
                throw new NotSupportedException("Flip type " + flipType);
            var result = new Image<TColor, TDepth>(Width, Height);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int from = Offset(y, x);
                    int to = result.Offset(Height - 1 - y, x);
                    result._data[to] = _data[from];
                    result._data[to + 1] = _data[from + 1];
                    result._data[to + 2] = _data[from + 2];
                }
            }
            return result;
        }

        /// <summary>
        /// A new image holding a copy of the given rectangle (clipped to the image). Emgu's sub-image
        /// shares its parent's pixels; this one is a copy, which is the same for reading and saving.
        /// </summary>
        public Image<TColor, TDepth> GetSubRect(Rectangle rect)
        {
            rect.Intersect(new Rectangle(0, 0, Width, Height));
            if (rect.Width <= 0 || rect.Height <= 0)
                throw new ArgumentException("The rectangle lies outside the image");
            var result = new Image<TColor, TDepth>(rect.Width, rect.Height);
            for (int y = 0; y < rect.Height; y++)
                Array.Copy(_data, Offset(rect.Y + y, rect.X), result._data, result.Offset(y, 0), rect.Width * Channels);
            return result;
        }

        /// <summary>
        /// Saves the image; the format follows the file's extension (png, jpg/jpeg, bmp, gif, tif/tiff).
        /// Written through System.IO so that Mono's MONO_IOMAP applies to the path.
        /// </summary>
        public void Save(string fileName)
        {
            ImageFormat format = FormatOf(fileName);
            using (var bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, Width, Height),
                                             ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                try
                {
                    for (int y = 0; y < Height; y++)
                        Marshal.Copy(_data, Offset(y, 0), IntPtr.Add(bd.Scan0, y * bd.Stride), Width * Channels);
                }
                finally
                {
                    bmp.UnlockBits(bd);
                }
                using (var stream = File.Create(fileName))
                    bmp.Save(stream, format);
            }
        }

        /// <summary>The region of interest (the whole image when none is set); set clips to the image.</summary>
        internal Rectangle ROI
        {
            get { return _roi; }
            set
            {
                Rectangle r = value;
                r.Intersect(new Rectangle(0, 0, _fullWidth, _fullHeight));
                _roi = r.Width > 0 && r.Height > 0 ? r : new Rectangle(0, 0, _fullWidth, _fullHeight);
            }
        }

        internal void ResetROI()
        {
            _roi = new Rectangle(0, 0, _fullWidth, _fullHeight);
        }

        /// <summary>Channel c (0 blue, 1 green, 2 red) at (row, col) of the region of interest.</summary>
        internal byte Get(int row, int col, int c)
        {
            return _data[Offset(row, col) + c];
        }

        internal void Set(int row, int col, int c, byte v)
        {
            _data[Offset(row, col) + c] = v;
        }

        internal static byte ToByte(double v)
        {
            if (double.IsNaN(v) || v <= 0) return 0;
            if (v >= 255) return 255;
            return (byte)Math.Round(v);
        }

        private void Allocate(int width, int height)
        {
            _fullWidth = width;
            _fullHeight = height;
            _data = new byte[width * height * Channels];
            ResetROI();
        }

        private int Offset(int row, int col)
        {
            if (row < 0 || row >= _roi.Height || col < 0 || col >= _roi.Width)
                throw new IndexOutOfRangeException("Pixel (row " + row + ", col " + col + ") is outside the "
                                                   + _roi.Width + "x" + _roi.Height + " image");
            return ((_roi.Y + row) * _fullWidth + _roi.X + col) * Channels;
        }

        private static void CheckKind()
        {
            if (typeof(TColor) != typeof(Bgr) || typeof(TDepth) != typeof(byte))
                throw new NotSupportedException("The Emgu.CV stand-in holds only Image<Bgr, byte>, not Image<"
                                                + typeof(TColor).Name + ", " + typeof(TDepth).Name + ">");
        }

        private static ImageFormat FormatOf(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".png": return ImageFormat.Png;
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".bmp": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: throw new NotSupportedException("Cannot save an image as '" + fileName + "': unknown extension");
            }
        }
    }
}
