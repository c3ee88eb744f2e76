/*
 * Wraps an optional Android bitmap that Graphics reads when drawing. Without one, Width and Height
 * report 0 and draws of the image are skipped. Dispose releases the bitmap and clears the field,
 * so later calls find nothing to release.
 */
using System;
using Android.Graphics;

namespace System.Drawing
{
    public class Image : IDisposable
    {
        protected Android.Graphics.Bitmap androidBitmapM = null;

        public Android.Graphics.Bitmap androidBitmap
        {
            get { return androidBitmapM; }
        }

        public Image() { }
        /// <summary>
        /// The image takes the passed bitmap as its own, and Dispose will dispose it.
        /// </summary>
        public Image(Android.Graphics.Bitmap androidBitmap)
        {
            this.androidBitmapM = androidBitmap;
        }

        public int Width
        {
            get 
            {
                return androidBitmapM == null ? 0 : androidBitmapM.Width;
            }
        }

        public int Height
        {
            get 
            {
                return androidBitmapM == null ? 0 : androidBitmapM.Height;
            }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public void Dispose()
        {
            if (androidBitmapM != null)
            {
                androidBitmapM.Dispose();
                androidBitmapM = null;
            }
        }
    }
}
