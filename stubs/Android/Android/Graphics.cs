// Stand-in for Android.Graphics (Xamarin's Mono.Android): draws real pixels by handing on to SkiaSharp.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        internal SKColor sk;
        public Color(int argb) { sk = new SKColor(unchecked((uint)argb)); }
        public Color(byte r, byte g, byte b, byte a = 255) { sk = new SKColor(r, g, b, a); }
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Green => new Color(0, 128, 0);
        public static Color Red => new Color(255, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Orange => new Color(255, 165, 0);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Argb(int a, int r, int g, int b) { return new Color((byte)r, (byte)g, (byte)b, (byte)a); }
        public static int GetRedComponent(int color) { return (color >> 16) & 0xff; }
        public static int GetGreenComponent(int color) { return (color >> 8) & 0xff; }
        public static int GetBlueComponent(int color) { return color & 0xff; }
        public static explicit operator int(Color c) { return unchecked((int)(uint)c.sk); }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap sk;
        public sealed class Config { public static readonly Config Argb8888 = new Config(); }
        internal Bitmap(SKBitmap bitmap) { sk = bitmap; }
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            // The config argument is ignored in this stub, so every bitmap is premultiplied 32-bit
            // BGRA; Android builds the bitmap in the format that config names.
            return new Bitmap(new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul)));
        }
        public int Width { get { return sk.Width; } }
        public int Height { get { return sk.Height; } }
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    pixels[offset + j * stride + i] = unchecked((int)(uint)sk.GetPixel(x + i, y + j));
        }
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    sk.SetPixel(x + i, y + j, new SKColor(unchecked((uint)pixels[offset + j * stride + i])));
        }
        protected override void Dispose(bool disposing) { sk?.Dispose(); sk = null; base.Dispose(disposing); }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke }
        public enum Align { Left, Center, Right }
        internal Style styleM = Style.Fill;
        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12;
        public Align TextAlign { get; set; } = Align.Left;
        public void SetStyle(Style style) { styleM = style; }
        internal SKFont font() { return new SKFont(SKTypeface.Default, TextSize); }
        internal SKPaint skPaint()
        {
            // Anti-aliasing is always on in this stub, whereas an Android Paint leaves it off
            // unless the anti-alias flag is set.
            return new SKPaint { Color = Color.sk, IsAntialias = true, Style = styleM == Style.Fill ? SKPaintStyle.Fill : SKPaintStyle.Stroke };
        }
        public float Ascent() { using (var f = font()) return f.Metrics.Ascent; }
        public float Descent() { using (var f = font()) return f.Metrics.Descent; }
        public float MeasureText(string text) { using (var f = font()) return f.MeasureText(text); }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        internal SKRect sk => new SKRect(Left, Top, Right, Bottom);
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Width() { return Right - Left; }
        public float Height() { return Bottom - Top; }
        internal SKRect sk => new SKRect(Left, Top, Right, Bottom);
    }

    public class Region : Java.Lang.Object { }

    public class Canvas : Java.Lang.Object
    {
        internal SKCanvas sk;
        public Canvas() { sk = new SKNoDrawCanvas(0, 0); }
        public Canvas(Bitmap bitmap) { sk = new SKCanvas(bitmap.sk); }
        internal Canvas(SKCanvas canvas) { sk = canvas; }
        /// <summary>
        /// The paint argument is ignored in this stub, so its alpha and other settings have no
        /// effect; Android applies them to the drawn bitmap.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { sk.DrawBitmap(bitmap.sk, left, top); }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            using (var p = new SKPaint { IsAntialias = true })
            using (var image = SKImage.FromBitmap(bitmap.sk))
                sk.DrawImage(image, src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : src.sk, dst.sk, new SKSamplingOptions(SKFilterMode.Linear), p);
        }
        public void DrawRect(Rect rect, Paint paint) { using (var p = paint.skPaint()) sk.DrawRect(rect.sk, p); }
        public void DrawRect(RectF rect, Paint paint) { using (var p = paint.skPaint()) sk.DrawRect(rect.sk, p); }
        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var p = paint.skPaint())
            using (var f = paint.font())
                sk.DrawText(text, x, y, (SKTextAlign)(int)paint.TextAlign, f, p);
        }
        protected override void Dispose(bool disposing) { sk?.Dispose(); sk = null; base.Dispose(disposing); }
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint { }
}

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            // The res argument is ignored in this stub, which reads the drawable by id through the
            // host instead of from the given Resources.
            return new Bitmap(SKBitmap.Decode(PhoneHost.Host.ResourceFile("drawable", id)));
        }
    }

    /// <summary>The frames of an animated GIF.</summary>
    public class Movie : Java.Lang.Object
    {
        SKCodec codecM;
        int timeM;
        public static Movie DecodeByteArray(byte[] data, int offset, int length)
        {
            return new Movie { codecM = SKCodec.Create(new SKMemoryStream(new System.ReadOnlySpan<byte>(data, offset, length).ToArray())) };
        }
        public int Duration() { int d = 0; foreach (var f in codecM.FrameInfo) d += f.Duration; return d; }
        public int Width() { return codecM.Info.Width; }
        public int Height() { return codecM.Info.Height; }
        public bool SetTime(int relativeMilliseconds) { timeM = relativeMilliseconds; return true; }
        public void Draw(Canvas canvas, float x, float y)
        {
            int frame = 0, t = 0;
            var frames = codecM.FrameInfo;
            while (frame < frames.Length - 1 && t + frames[frame].Duration <= timeM) t += frames[frame++].Duration;
            using (var bitmap = new SKBitmap(codecM.Info.WithColorType(SKColorType.Bgra8888)))
            {
                codecM.GetPixels(bitmap.Info, bitmap.GetPixels(), new SKCodecOptions(frame));
                canvas.sk.DrawBitmap(bitmap, x, y);
            }
        }
        protected override void Dispose(bool disposing) { codecM?.Dispose(); codecM = null; base.Dispose(disposing); }
    }
}

namespace Android.Graphics.Drawables
{
    public class BitmapDrawable : Java.Lang.Object { }
}
