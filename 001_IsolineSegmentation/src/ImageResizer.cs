/*
 * Makes aspect-preserving scaled copies of images: a thumbnail whose longer side equals a
 * requested size, or a copy fitted inside the primary screen's bounds. A file that cannot be
 * loaded is replaced by GlobalData.InvalidImage, and if drawing the source fails, that same image
 * is drawn into the new bitmap instead. Each method returns a new Bitmap for the caller to own.
 */
using System.Windows.Forms;
using System.Drawing;

namespace SmartArrangement
{
    public static class ImageResizer
    {      
        public static Image CreateThumbnailFromFile(string fileName, int newSize)
        {
            Image image;
            try
            {
                image = new Bitmap(fileName);
            }
            catch
            {
                // Any exception from the Bitmap constructor, such as a missing file or an
                // unreadable format, is caught here, so the caller still gets a thumbnail.
                image = GlobalData.InvalidImage;                
            }
            var thumbnailImage = CreateThumbnailFromImage(image, newSize);
            // Compared by reference so that only the bitmap loaded here is disposed and the shared
            // placeholder stays usable for later calls.
            if (image != GlobalData.InvalidImage)
            {
                image.Dispose();
            }
            return thumbnailImage;
        }

        public static Image CreateThumbnailFromImage(Image image, int newSize)
        {
            int w = image.Width;
            int h = image.Height;

            // The longer side becomes newSize and the other side is truncated by the int cast:
            // 800x600 with newSize 100 gives ratio 1.333 and 100x75, and 600x800 gives 75x100.
            if (w >= h)
            {
                float aspectRatio = (float)w / (float)h;
                w = newSize;
                h = (int)(w / aspectRatio);
            }
            else
            {
                float aspectRatio = (float)h / (float)w;
                h = newSize;
                w = (int)(h / aspectRatio);
            }

            Image thumbnailImage = new Bitmap(w, h);

            try
            {
                using (Graphics g = Graphics.FromImage(thumbnailImage))
                {
                    g.DrawImage(image, 0, 0, w, h);
                }
            }
            catch 
            {
                // Draws the placeholder into the bitmap of the already computed size, so a failed
                // draw still returns an image of the expected dimensions.
                using (Graphics g = Graphics.FromImage(thumbnailImage))
                {
                    g.DrawImage(GlobalData.InvalidImage, 0, 0, w, h);
                }
            }

            return thumbnailImage;
        }

        public static Image CreateResizedFullScreenImageFromImage(Image image)
        {
            int w = image.Width;
            int h = image.Height;

            // Fills the screen width first and falls back to the height if the result is too tall.
            // With a 1920x1080 screen, a 1600x1200 image gives 1920x1440, then 1440x1080. Smaller
            // images are scaled up, too.
            if (w >= h)
            {
                float aspectRatio = (float)w / (float)h;
                w = Screen.PrimaryScreen.Bounds.Width;
                h = (int)(w / aspectRatio);
                if (h > Screen.PrimaryScreen.Bounds.Height)
                {
                    h = Screen.PrimaryScreen.Bounds.Height;
                    w = (int)(h * aspectRatio);
                }
            }
            else
            {
                // For portrait images the ratio is h/w, so the width is h divided by it. A
                // 1000x2000 image on a 1920x1080 screen gives 540x1080.
                float aspectRatio = (float)h / (float)w;
                h = Screen.PrimaryScreen.Bounds.Height;
                w = (int)(h / aspectRatio);
                if (w > Screen.PrimaryScreen.Bounds.Width)
                {
                    w = Screen.PrimaryScreen.Bounds.Width;
                    h = (int)(w * aspectRatio);
                }
            }

            Image thumbnailImage = new Bitmap(w, h);

            try
            {
                using (Graphics g = Graphics.FromImage(thumbnailImage))
                {
                    g.DrawImage(image, 0, 0, w, h);
                }
            }
            catch
            {
                using (Graphics g = Graphics.FromImage(thumbnailImage))
                {
                    g.DrawImage(GlobalData.InvalidImage, 0, 0, w, h);
                }
            }

            return thumbnailImage;
        }
    }
}
