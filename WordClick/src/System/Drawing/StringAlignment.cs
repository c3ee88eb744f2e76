/*
 * Supplies a string alignment enumeration with values Near and Center.
 */
namespace System.Drawing
{
    public enum StringAlignment
    {
        Near,
        Center
    }
}
