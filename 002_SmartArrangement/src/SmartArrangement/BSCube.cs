/*
 * Plain data holder with public fields only: bounding size, result count, step and pixel sizes,
 * destination width, height and points, global translation and minimum corner, and five part-type
 * vectors.
 */
using MyGeometry;

namespace SmartArrangement
{
    public class BSCube
    {
        public Vector3d boundingSize;

        public int resultCount;
        public double stepPixelSize;
        public double[] dstPts;


        public int dstWidth;
        public int dstHeight;
        public float pixelSize;

        public Vector3d globalTranslation; //In grid space, it's {0,0,0}
        public Vector3d globalMinCorner;

        //internal voxel representation

        public Vector3d partType_Stand;
        public Vector3d partType_Like;
        public Vector3d partType_LeanLeft;
        public Vector3d partType_LeanRight;
        public Vector3d partType_SitLeft;
    }

}
