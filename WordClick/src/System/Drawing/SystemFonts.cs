/*
 * DefaultFont builds a new size-10 font, above Font's minimum of 9, on each access.
 */
namespace System.Drawing
{
    internal class SystemFonts
    {
        public static Font DefaultFont
        {
            get { return new Font(new FontFamily(), 10); }
        }
    }
}
