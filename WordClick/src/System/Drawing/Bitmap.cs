/*
 * An Image whose constructor creates an ARGB 8888 Android bitmap. A zero or negative width or
 * height leaves it without one, so it reports size 0×0.
 */
namespace System.Drawing
{
    using Imaging;

    #region Bitmap
    internal class Bitmap : Image
    {
        public Bitmap(int width, int height, PixelFormat pixelFormat = PixelFormat.Format32bppArgb)
        {
            var cfg = Android.Graphics.Bitmap.Config.Argb8888;
            if (width > 0 && height > 0)
            {
                androidBitmapM = Android.Graphics.Bitmap.CreateBitmap(width, height, cfg);
            }
        }
    }
    #endregion
}
