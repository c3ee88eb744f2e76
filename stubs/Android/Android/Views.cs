// Stand-in for Android.Views and Android.Util (Xamarin's Mono.Android): views with ids, parents and
// visibility, a plain layout pass, drawing onto the phone's window, and layouts inflated from the app's XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using PhoneHost;
using SkiaSharp;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum GravityFlags { Center = 17 }
    public enum Keycode { Back = 4, VolumeUp = 24, VolumeDown = 25 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum MotionEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; private set; }
        public Keycode KeyCode { get; private set; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float xM, yM;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; xM = x; yM = y; }
        public MotionEventActions Action { get; private set; }
        public float GetX() { return xM; }
        public float GetY() { return yM; }
    }

    public class View : Java.Lang.Object
    {
        ViewStates visibilityM;
        bool enabledM = true;
        internal ViewGroup parentM;
        internal ViewGroup.LayoutParams layoutParamsM;
        internal int leftM, topM, widthM, heightM;
        internal Color? backgroundM;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var set = attrs as AttributeSet;
            if (set == null) return;
            string id = set.Get("id");
            if (id != null) Id = Host.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            layoutParamsM = new ViewGroup.LayoutParams(AttributeSet.Size(set.Get("layout_width")), AttributeSet.Size(set.Get("layout_height")));
        }

        public Context Context { get; private set; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get { return parentM; } }
        public int Width { get { return widthM; } }
        public int Height { get { return heightM; } }
        public ViewStates Visibility { get { return visibilityM; } set { visibilityM = value; Host.RequestLayout(); } }
        public virtual bool Enabled { get { return enabledM; } set { enabledM = value; Host.Invalidate(); } }
        public bool Post(Action action) { Host.Ui.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Host.Ui.Post(action, delayMillis); return true; }
        public void Invalidate() { Host.Invalidate(); }
        public void BringToFront() { parentM?.bringChildToFront(this); }
        /// <summary>
        /// Always returns true with no focus change; Android returns whether the view actually took
        /// focus.
        /// </summary>
        public bool RequestFocus() { return true; }
        public void SetBackgroundColor(Color color) { backgroundM = color; Host.Invalidate(); }

        public View FindViewById(int id) { return find(id); }
        public T FindViewById<T>(int id) where T : View { return (T)find(id); }
        internal virtual View find(int id) { return Id == id ? this : null; }

        protected virtual void OnWindowVisibilityChanged(ViewStates visibility) { }
        internal void dispatchWindowVisibility(ViewStates visibility) { OnWindowVisibilityChanged(visibility); }
        public virtual bool OnTouchEvent(MotionEvent e) { return false; }

        protected virtual void DispatchDraw(Canvas canvas) { }

        internal virtual int measureHeight(int parentHeight) { return 40; }
        internal virtual int measureWidth(int parentWidth) { return parentWidth; }
        internal virtual void layout(int left, int top, int width, int height) { leftM = left; topM = top; widthM = width; heightM = height; }

        /// <summary>What a plain box shows of the view: its text, or its page.</summary>
        internal virtual string boxText() { return null; }
        internal virtual SKColor? boxFill() { return backgroundM.HasValue ? backgroundM.Value.sk : (SKColor?)null; }

        internal void drawTree(Canvas canvas)
        {
            if (Visibility != ViewStates.Visible) return;
            var sk = canvas.sk;
            sk.Save();
            sk.Translate(leftM, topM);
            sk.ClipRect(new SKRect(0, 0, widthM, heightM));
            var fill = boxFill();
            if (fill.HasValue) using (var p = new SKPaint { Color = fill.Value }) sk.DrawRect(0, 0, widthM, heightM, p);
            var text = boxText();
            if (text != null)
            {
                using (var p = new SKPaint { Color = SKColors.Gray, Style = SKPaintStyle.Stroke }) sk.DrawRect(0.5f, 0.5f, widthM - 1, heightM - 1, p);
                using (var p = new SKPaint { Color = Enabled ? SKColors.Black : SKColors.Gray, IsAntialias = true })
                using (var font = new SKFont(SKTypeface.Default, Math.Max(10, Math.Min(textSize(), heightM * 0.7f))))
                {
                    float y = (heightM - font.Metrics.Ascent - font.Metrics.Descent) / 2;
                    foreach (var line in wrap(text, font, widthM - 12).Take(Math.Max(1, (int)(heightM / font.Spacing))))
                    {
                        sk.DrawText(line, 6, text.Contains('\n') ? font.Spacing : y, SKTextAlign.Left, font, p);
                        sk.Translate(0, font.Spacing);
                    }
                }
            }
            DispatchDraw(canvas);
            sk.Restore();
        }
        internal virtual float textSize() { return 20; }

        static IEnumerable<string> wrap(string text, SKFont font, float width)
        {
            foreach (var paragraph in text.Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    if (line.Length > 0 && font.MeasureText(line + " " + word) > width) { yield return line; line = word; }
                    else line = line.Length == 0 ? word : line + " " + word;
                }
                yield return line;
            }
        }

        internal virtual string describe()
        {
            var id = Id == -1 ? null : Host.ResourceName("Id", Id) ?? Id.ToString();
            return GetType().Name + (id == null ? "" : " #" + id) + " " + Visibility.ToString().ToLower() + (Enabled ? "" : " disabled");
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width, Height;
        }
        public class MarginLayoutParams : LayoutParams { public MarginLayoutParams(int width, int height) : base(width, height) { } }

        public void AddView(View child) { AddView(child, -1, child.layoutParamsM ?? new LayoutParams(LayoutParams.FillParent, LayoutParams.WrapContent)); }
        public void AddView(View child, int index, LayoutParams parameters)
        {
            // Throws InvalidOperationException here, where Android throws IllegalStateException
            // for a child that already has a parent.
            if (child.parentM != null) throw new InvalidOperationException("The specified child already has a parent.");
            child.parentM = this;
            child.layoutParamsM = parameters;
            children.Insert(index < 0 ? children.Count : index, child);
            Host.RequestLayout();
        }
        public void RemoveView(View view)
        {
            if (view == null || !children.Remove(view)) return;
            view.parentM = null;
            Host.Detach(view);
            Host.RequestLayout();
        }
        internal void bringChildToFront(View child) { children.Remove(child); children.Add(child); Host.RequestLayout(); }
        internal override View find(int id) { return base.find(id) ?? children.Select(c => c.find(id)).FirstOrDefault(v => v != null); }

        protected override void DispatchDraw(Canvas canvas) { foreach (var child in children.ToList()) child.drawTree(canvas); }

        internal int sizeOf(int spec, int parentSize, Func<int> measure) { return spec == LayoutParams.FillParent ? parentSize : spec == LayoutParams.WrapContent ? measure() : spec; }
        internal override int measureHeight(int parentHeight) { return children.Where(c => c.Visibility != ViewStates.Gone).Sum(c => c.measureHeight(parentHeight)); }
    }

    /// <summary>The window's decor: each child fills it.</summary>
    class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        internal override void layout(int left, int top, int width, int height)
        {
            base.layout(left, top, width, height);
            foreach (var child in children) child.layout(0, 0, width, height);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context contextM;
        internal LayoutInflater(Context context) { contextM = context; }

        /// <summary>Builds the views of the app's layout XML; a tag with a dot is the app's own class.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = build(XDocument.Load(Host.ResourceFile("layout", resource)).Root);
            // Returns the inflated view even when it is attached, while Android returns the root
            // in that case. With attachToRoot false, the root's layout parameters are not applied
            // either.
            if (attachToRoot && root != null) root.AddView(view);
            return view;
        }

        View build(XElement element)
        {
            var name = element.Name.LocalName;
            var type = name.Contains('.') ? Host.AppAssembly.GetType(name, true) : typeof(View).Assembly.GetType("Android.Widget." + name, true);
            var view = (View)Activator.CreateInstance(type, contextM, new AttributeSet(element));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(build(child));
            return view;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    /// <summary>The attributes of one element of a layout XML.</summary>
    class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly Dictionary<string, string> values;
        public AttributeSet(XElement element) { values = element.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value); }
        public string Get(string name) { string v; return values.TryGetValue(name, out v) ? v : null; }
        public static int Size(string value)
        {
            if (value == null || value == "wrap_content") return Android.Views.ViewGroup.LayoutParams.WrapContent;
            if (value == "fill_parent" || value == "match_parent") return Android.Views.ViewGroup.LayoutParams.FillParent;
            // Reads only the leading digits and drops the unit, so "48dp" gives 48 pixels; Android
            // scales dp and sp by the screen density.
            return int.Parse(new string(value.TakeWhile(char.IsDigit).ToArray()));
        }
    }

    public static class Xml
    {
        public static IAttributeSet AsAttributeSet(System.Xml.XmlReader parser)
        {
            parser.MoveToContent();
            return new AttributeSet((XElement)XNode.ReadFrom(parser));
        }
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public static class Log
    {
        /// <summary>
        /// Always returns 0, while Android's log calls return the number of bytes written.
        /// </summary>
        static int log(string level, string tag, string msg) { Host.Report("log: " + level + "/" + tag + ": " + msg); return 0; }
        public static int Verbose(string tag, string msg) { return log("V", tag, msg); }
        public static int Info(string tag, string msg) { return log("I", tag, msg); }
        public static int Warn(string tag, string msg) { return log("W", tag, msg); }
        public static int Error(string tag, string msg) { return log("E", tag, msg); }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleDropDownItem1Line = 17367050;
        }
    }
}
