/*
 * Supplies a font style enumeration whose only value is Regular.
 */
namespace System.Drawing
{
    public enum FontStyle
    {
        Regular
    }
}
