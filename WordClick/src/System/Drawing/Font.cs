/*
 * Records a font's size, unit and style for the drawing layer. Graphics reads only Size, using it
 * as the Android paint's text size.
 */
using System;

namespace System.Drawing
{
    public class Font : IDisposable
    {
        private float emSizeM;
        private GraphicsUnit unitM;
        private FontStyle fontStyleM = FontStyle.Regular;
    
        public FontFamily FontFamily { get; set; }
        /// <summary>
        /// Every constructor raises smaller sizes to this value before rounding.
        /// </summary>
        const float MIN_EMSIZE = 9;

        public Font(FontFamily family, float emSize)
        {
            FontFamily = family;
            // The size is clamped, then rounded to a whole number with banker's rounding: 7.6
            // becomes 9, 12.5 becomes 12 and 13.5 becomes 14.
            emSizeM = (float)Math.Round(Math.Max(emSize, MIN_EMSIZE));
        }
    
        public Font(string familyName, float emSize, GraphicsUnit unit)
        {
            FontFamily = new FontFamily();
            emSizeM = (float)Math.Round(Math.Max(emSize, MIN_EMSIZE));
            unitM = unit;
        }

        public Font(FontFamily family, float emSize, GraphicsUnit unit)
        {
            FontFamily = family;
            emSizeM = (float)Math.Round(Math.Max(emSize, MIN_EMSIZE));
            unitM = unit;
        }

        public Font(FontFamily family, float emSize, FontStyle style, GraphicsUnit unit)
        {
            FontFamily = family;
            fontStyleM = style;
            emSizeM = (float)Math.Round(Math.Max(emSize, MIN_EMSIZE));
        }

        public float Size
        {
            get { return emSizeM; }
        }

        /// <summary>
        /// Holds no native resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
