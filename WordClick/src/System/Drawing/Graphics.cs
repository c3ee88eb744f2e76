/*
 * Emulates part of System.Drawing.Graphics on an Android Canvas. Image draws unwrap the Android
 * bitmap and are skipped when the image has none, and float overloads round to integers and
 * delegate. Fills and text create a Paint per call, colour it through Brush.applyToPaint, and
 * dispose it and any Android rectangles before returning. Disposing the Graphics disposes its
 * canvas.
 */
using System;

namespace System.Drawing
{
    using Android.Graphics;
    using Android.Text;

    public class Graphics : IDisposable
    {
        /// <summary>
        /// The canvas draws straight into the image's own bitmap. Nothing is copied back
        /// afterwards. An image without a bitmap gets a canvas without one, which draws nothing.
        /// </summary>
        public static Graphics FromImage(Image image)
        {
            return new Graphics(image.androidBitmap == null ? new Canvas() : new Canvas(image.androidBitmap));
        }

        private Canvas canvasM;

        /// <summary>
        /// The Graphics takes ownership of the canvas, and Dispose disposes it.
        /// </summary>
        public Graphics(Canvas canvas)
        {
            canvasM = canvas;
        }

        public void DrawImageUnscaled(Image image, Point point)
        {
            if (image.androidBitmap != null)
                canvasM.DrawBitmap(image.androidBitmap, point.X, point.Y, null);
        }

        public void DrawImage(Image image, RectangleF destRect, RectangleF srcRect, GraphicsUnit srcUnit)
        {
            // Each float rectangle is rounded to an integer one before drawing.
            DrawImage(image, Rectangle.Round(destRect), Rectangle.Round(srcRect), srcUnit);
        }

        public void DrawImage(Image image, Rectangle destRect, Rectangle srcRect, GraphicsUnit srcUnit)
        {
            // Android Rect takes the left, top, right and bottom edges, not width and height,
            // hence the edge properties.
            var srcAndroidRect = new Android.Graphics.Rect(srcRect.Left, srcRect.Top, srcRect.Right, srcRect.Bottom);
            var destAndroidRect = new Android.Graphics.Rect(destRect.Left, destRect.Top, destRect.Right, destRect.Bottom);
            if (image.androidBitmap != null)
                canvasM.DrawBitmap(image.androidBitmap, srcAndroidRect, destAndroidRect, null);

            // The Java-backed rectangles are released even when the image had no bitmap and
            // nothing was drawn.
            srcAndroidRect.Dispose();
            destAndroidRect.Dispose();
        }

        public void DrawImage(Image image, RectangleF rect)
        {
            DrawImage(image, Rectangle.Round(rect));
        }

        public void DrawImage(Image image, Rectangle rect)
        {
            var androidRect = new Android.Graphics.Rect(rect.Left, rect.Top, rect.Right, rect.Bottom);
            if (image.androidBitmap != null)
                canvasM.DrawBitmap(image.androidBitmap, null, androidRect, null);
            androidRect.Dispose();
        }

        public void DrawImage(Image image, Point point)
        {
            if (image.androidBitmap != null)
                canvasM.DrawBitmap(image.androidBitmap, point.X, point.Y, null);
        }
        public void DrawImage(Image image, float x, float y)
        {
            // Coordinates are rounded, not truncated, using banker's rounding: 2.5 gives 2 and 3.5
            // gives 4.
            DrawImage(image, (int)Math.Round(x), (int)Math.Round(y));
        }
        public void DrawImage(Image image, int x, int y)
        {
            if (image.androidBitmap != null)
                canvasM.DrawBitmap(image.androidBitmap, x, y, null);
        }

        public void FillRectangle(Brush brush, Rectangle rect)
        {
            // Each fill builds and disposes its own paint, so no colour state carries over between
            // calls.
            var paint = new Android.Graphics.Paint();
            paint.SetStyle(Android.Graphics.Paint.Style.Fill);
            brush.applyToPaint(paint);
            var rectF = new Android.Graphics.Rect(rect.Left, rect.Top, rect.Right, rect.Bottom);
            canvasM.DrawRect(rectF, paint);
            rectF.Dispose();
            paint.Dispose();
        }

        public void FillRectangle(Brush brush, RectangleF rect)
        {
            var paint = new Android.Graphics.Paint();
            paint.SetStyle(Android.Graphics.Paint.Style.Fill);
            brush.applyToPaint(paint);
            // The float overload keeps fractional edges by using RectF.
            var rectF = new Android.Graphics.RectF(rect.Left, rect.Top, rect.Right, rect.Bottom);
            canvasM.DrawRect(rectF, paint);
            rectF.Dispose();
            paint.Dispose();
        }

        public Android.Graphics.Region Clip
        {
            get { return new Android.Graphics.Region(); }
            set { }
        }

        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle)
        {
            DrawString(s, font, brush, layoutRectangle, new StringFormat());
        }

        /// <summary>
        /// Counts lines as newline characters plus one. An empty string gives 1, and a string
        /// holding two newlines gives 3.
        /// </summary>
        int getRowCount(string s)
        {
            int ret=1;
            for (int i = 0; i < s.Length; i++)
                if (s[i]=='\n')
                    ret++;
            return ret;
        }
        
        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle, StringFormat format)
        {
            var paint = new TextPaint();
            try
            {
                // Font.Size, already clamped to at least 9, becomes the paint's text size.
                paint.TextSize = font.Size;
                brush.applyToPaint(paint);

                using (var textBounds = new Android.Graphics.RectF(layoutRectangle.Left, layoutRectangle.Top, layoutRectangle.Right, layoutRectangle.Bottom))
                {
                    using (new Android.Graphics.Rect())
                    {
                        var alignment = format.Alignment;
                        // Only Near is mapped. For other values the paint keeps its default left
                        // alignment, and the x below centres each row in either case.
                        if (alignment == StringAlignment.Near)
                        {
                            paint.TextAlign = Android.Graphics.Paint.Align.Left;
                        }
                        // Splitting on both CRLF and LF with empty entries removed means blank
                        // lines take no vertical space: two lines separated by a blank line draw
                        // as adjacent rows.
                        string[] rows = s.Split(new string[] { "\r\n","\n" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < rows.Length; i++)
                        {
                            float rowWidth=0.0f, rowHeight=0.0f;
                            measureStringHelper(paint, rows[i], out rowWidth, out rowHeight);
                            // The left edge that centres this row horizontally within the bounds.
                            var x = textBounds.Left + (textBounds.Width() - rowWidth) / 2;
                            // The top of row i, with the whole block centred vertically. For a
                            // 100-high box at top 0 with two 20-high rows, row 0 starts at 30 and
                            // row 1 at 50. Only the top is truncated to int.
                            var y = (int)textBounds.Top + (textBounds.Height()- rowHeight * rows.Length)/2 + i * rowHeight;
                            // DrawText takes a baseline, placed four fifths of the way down the
                            // row: 30 + 20 − 4 = 46 for row 0 in the example above.
                            canvasM.DrawText(rows[i], x, y + rowHeight - rowHeight / 5, paint);
                        }
                    }
                }
            }
            finally
            {
                paint.Dispose();
            }
        }
        void measureStringHelper(Android.Graphics.Paint paint, string text, out float width, out float height)
        {
            // Height comes from the paint's negative ascent and its descent, so it depends only on
            // text size and is the same for every string. Width is the measured advance of the
            // text.
            float ascent = paint.Ascent();
            float descent = paint.Descent();
            height = descent - ascent;
            width = paint.MeasureText(text);
        }

        public SizeF MeasureString(string text, Font font)
        {
            // Measures the string as a single line; newlines are not split as DrawString does.
            var paint = new Android.Graphics.Paint();
            paint.TextSize = font.Size;
            float width, height;
            measureStringHelper(paint, text, out width, out height);
            paint.Dispose();
            return new SizeF(width,height);
        }

        public void Dispose()
        {
            // Nulling the canvas makes a second Dispose a no-op.
            if (canvasM != null)
            {
                canvasM.Dispose();
                canvasM = null; 
            }
        }
    }
}
