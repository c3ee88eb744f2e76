/*
 * Supplies a graphics unit enumeration; Pixel is its only value.
 */
namespace System.Drawing
{
    public enum GraphicsUnit
    {
        Pixel
    }
}
