/*
 * Supplies a pixel format enumeration, Format32bppArgb 0, Format32bppRgb 1.
 */
namespace System.Drawing.Imaging
{
    public enum PixelFormat
    {
        Format32bppArgb,
        Format32bppRgb
    }
}
