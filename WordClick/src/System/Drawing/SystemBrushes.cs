/*
 * WindowText returns a new black brush on every access.
 */
using System;

namespace System.Drawing
{
    internal class SystemBrushes
    {
        public static Brush WindowText
        {
            get { return new Brush(Brush.Type.BlackBrush); }
        }
    }
}
