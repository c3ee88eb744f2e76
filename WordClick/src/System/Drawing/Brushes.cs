/*
 * Named shortcuts for the Brush kinds. Each getter builds a new Brush on every access, so two
 * reads never return the same instance. Comparing brushes needs the type property, not reference
 * equality.
 */
namespace System.Drawing
{
    public class Brushes
    {
        public static Brush White
        {
            get { return new Brush(Brush.Type.WhiteBrush); }
        }
        public static Brush Black
        {
            get { return new Brush(Brush.Type.BlackBrush); }
        }
        public static Brush Green
        {
            get { return new Brush(Brush.Type.GreenBrush); }
        }
        public static Brush Red
        {
            get { return new Brush(Brush.Type.RedBrush); }
        }
        public static Brush Blue
        {
            get { return new Brush(Brush.Type.BlueBrush); }
        }
        /// <summary>
        /// Maps to GoldenBrush, which applyToPaint draws as orange.
        /// </summary>
        public static Brush Golden
        {
            get { return new Brush(Brush.Type.GoldenBrush); }
        }
        public static Brush LightGray
        {
            get { return new Brush(Brush.Type.LightGray); }
        }
    }
}
