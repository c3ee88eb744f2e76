/*
 * Holds two alignments; Graphics.DrawString consults only Alignment.
 */
namespace System.Drawing
{
    public class StringFormat
    {
        public StringAlignment Alignment { get; set; }
        public StringAlignment LineAlignment { get; set; }
    }
}
