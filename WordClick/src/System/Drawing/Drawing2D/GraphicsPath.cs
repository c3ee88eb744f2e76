/*
 * Keeps no state: the constructor and CloseFigure have empty bodies.
 */
namespace System.Drawing.Drawing2D
{
    public class GraphicsPath
    {
        public GraphicsPath(Point[] pts, byte[] types)
        {
         
        }
        public void CloseFigure()
        {
        }
    }
}
