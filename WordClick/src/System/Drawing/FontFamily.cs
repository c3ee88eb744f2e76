/*
 * Carries no data; Font stores an instance but never reads from it.
 */
namespace System.Drawing
{
    public class FontFamily
    {
        public FontFamily() { }
    }
}
