/*
 * Holds shared images that are built once, when the class is first used. The static constructor
 * reads the thumbnail size from the application settings, loads the invalid and loading images
 * from resources, and makes a thumbnail of each at that size.
 */
using System.Drawing;

namespace SmartArrangement
{
    internal static class GlobalData
    {
        public static readonly int ThumbnailSize;
        public static readonly Image InvalidImage;
        public static readonly Image InvalidImageThumbnail;
        public static readonly Image LoadingImage;
        public static readonly Image LoadingImageThumbnail;

        static GlobalData()
        {
            ThumbnailSize = Properties.Settings.Default.ThumbnailSize;
            InvalidImage = SmartArrangement.Properties.Resources.InvalidImage;
            InvalidImageThumbnail = ImageResizer.CreateThumbnailFromImage(InvalidImage, ThumbnailSize);
            LoadingImage = SmartArrangement.Properties.Resources.LoadingImage;
            LoadingImageThumbnail = ImageResizer.CreateThumbnailFromImage(LoadingImage, ThumbnailSize);
        }
    }
}
