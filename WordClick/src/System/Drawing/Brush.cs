/*
 * A Brush is only a named colour kind. Graphics hands it a fresh Paint, and applyToPaint sets that
 * paint's Color to the matching Android colour, leaving style and all other settings untouched.
 */
namespace System.Drawing
{
    using Android.Graphics;
    #region Brush
    public class Brush
    {
        private Type typeM;
        public enum Type
        {
            WhiteBrush,
            BlackBrush,
            GreenBrush,
            RedBrush,
            BlueBrush,
            GoldenBrush,
            LightGray
        };

        public Type type
        {
            get { return typeM; }
        }

        /// <summary>
        /// The kind is fixed at construction; there is no setter.
        /// </summary>
        public Brush(Type type)
        {
            typeM = type;
        }

        public void applyToPaint(Paint paint)
        {
            // A value outside the enum matches no case and leaves the paint's colour as it was.
            switch (type) {
                case Type.WhiteBrush:
                    paint.Color = Android.Graphics.Color.White;
                    break;
                case Type.GreenBrush:
                    paint.Color = Android.Graphics.Color.Green;
                    break;
                case Type.BlackBrush:
                    paint.Color = Android.Graphics.Color.Black;
                    break;
                case Type.RedBrush:
                    paint.Color = Android.Graphics.Color.Red;
                    break;
                case Type.BlueBrush:
                    paint.Color = Android.Graphics.Color.Blue;
                    break;
                case Type.GoldenBrush:
                    // Golden is painted with Android's orange constant.
                    paint.Color = Android.Graphics.Color.Orange;
                    break;
                case Type.LightGray:
                    paint.Color = Android.Graphics.Color.LightGray;
                    break;
            }
        }
    }
    #endregion
}
