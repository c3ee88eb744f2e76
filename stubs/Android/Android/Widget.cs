// Stand-in for Android.Widget, Android.Webkit and Android.Text (Xamarin's Mono.Android): widgets laid
// out plainly and drawn as boxes with their text; a WebView loads what LoadUrl names through the network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using PhoneHost;
using SkiaSharp;

namespace Android.Widget
{
    public enum LayoutRules { Below = 3, AlignParentTop = 10 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            internal readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();
            public LayoutParams(int width, int height) : base(width, height) { }
            public void AddRule(LayoutRules verb, int anchor = -1) { rules[verb] = anchor; }
            public void AddRule(LayoutRules verb) { rules[verb] = -1; }
        }

        internal override void layout(int left, int top, int width, int height)
        {
            base.layout(left, top, width, height);
            var done = new HashSet<View>();
            foreach (var child in children.ToList()) place(child, done);
        }

        /// <summary>
        /// In this stub only the Below rule moves a child. Each child starts at the left edge, and
        /// other rules such as AlignParentTop are not looked at, nor are margins. Android's
        /// RelativeLayout honors all of them.
        /// </summary>
        void place(View child, HashSet<View> done)
        {
            if (!done.Add(child)) return;
            var lp = child.layoutParamsM as LayoutParams;
            int top = 0, anchorId;
            if (lp != null && lp.rules.TryGetValue(LayoutRules.Below, out anchorId))
            {
                var anchor = children.FirstOrDefault(c => c.Id == anchorId && c.Visibility != ViewStates.Gone);
                if (anchor != null) { place(anchor, done); top = anchor.topM + anchor.heightM; }
            }
            var p = child.layoutParamsM ?? new ViewGroup.LayoutParams(LayoutParams.FillParent, LayoutParams.FillParent);
            int w = sizeOf(p.Width, widthM, () => child.measureWidth(widthM));
            int h = sizeOf(p.Height, heightM - top, () => child.measureHeight(heightM - top));
            child.layout(0, top, w, h);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }

        /// <summary>Lays the children out one below the other.</summary>
        internal override void layout(int left, int top, int width, int height)
        {
            // This stub does not look at orientation, weights or margins. Android's LinearLayout
            // lays children side by side unless it is set to vertical, and it honors weights and
            // margins.
            base.layout(left, top, width, height);
            int y = 0;
            foreach (var child in children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var p = child.layoutParamsM ?? new ViewGroup.LayoutParams(LayoutParams.FillParent, LayoutParams.WrapContent);
                int h = sizeOf(p.Height, height - y, () => child.measureHeight(height - y));
                child.layout(0, y, sizeOf(p.Width, width, () => child.measureWidth(width)), h);
                y += h;
            }
        }
    }

    public class TextView : View
    {
        string textM = "";
        float textSizeM = 20;
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { textM = (attrs as AttributeSet)?.Get("text") ?? ""; }

        public string Text
        {
            get { return textM; }
            set
            {
                var old = textM;
                textM = value ?? "";
                Host.Invalidate();
                // Only OnTextChanged is called in this stub. Android also calls BeforeTextChanged
                // ahead of the change and AfterTextChanged after it.
                foreach (var watcher in watchers.ToList())
                    watcher.OnTextChanged(new Java.Lang.String(textM), 0, old.Length, textM.Length);
            }
        }
        public GravityFlags Gravity { get; set; }
        /// <summary>
        /// This stub ignores the unit and takes the size as given. Android converts the size to
        /// pixels by its unit, such as sp or dp.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) { textSizeM = size; Host.RequestLayout(); }
        /// <summary>
        /// Does nothing in this stub, while Android draws the text in this color.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void AddTextChangedListener(ITextWatcher watcher) { watchers.Add(watcher); }
        internal override float textSize() { return textSizeM; }
        internal override int measureHeight(int parentHeight) { return (int)(textSizeM * 1.2f) + 4; }
        internal override string boxText() { return Text; }
        internal override string describe() { return base.describe() + " \"" + Text.Replace("\n", "\\n") + "\""; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override SKColor? boxFill() { return SKColors.White; }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public BaseAdapter Adapter { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler Click;
        internal void performClick() { Click?.Invoke(this, EventArgs.Empty); }
        internal override SKColor? boxFill() { return new SKColor(0xE0, 0xE0, 0xE0); }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; private set; }
        }
    }

    public class Spinner : AdapterView
    {
        int selectionM, reportedM = -1;
        View convertViewM;
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        BaseAdapter adapterM;
        /// <summary>As Android does, a new adapter selects its first item.</summary>
        public BaseAdapter Adapter { get { return adapterM; } set { adapterM = value; selectionM = 0; Host.RequestLayout(); } }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public int SelectedItemPosition { get { return Adapter == null || Adapter.Count == 0 ? -1 : Math.Min(selectionM, Adapter.Count - 1); } }
        public void SetSelection(int position) { selectionM = position; Host.RequestLayout(); }

        /// <summary>As Android does, a selection that changed since the last layout is reported after it.</summary>
        internal override void layout(int left, int top, int width, int height)
        {
            base.layout(left, top, width, height);
            int position = SelectedItemPosition;
            if (position == reportedM) return;
            reportedM = position;
            if (position >= 0) Post(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position)));
        }

        internal void select(int position)
        {
            selectionM = reportedM = position;
            Host.Invalidate();
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
        internal string selectedText()
        {
            int pos = SelectedItemPosition;
            if (pos < 0) return "";
            convertViewM = Adapter.GetView(pos, convertViewM, this);
            return (convertViewM as TextView)?.Text ?? "";
        }
        internal override float textSize() { return (convertViewM as TextView)?.textSize() ?? 20; }
        internal override int measureHeight(int parentHeight) { return (int)(textSize() * 1.3f) + 6; }
        internal override string boxText() { return selectedText() + "  v"; }
        internal override string describe()
        {
            return base.describe() + " selected=" + SelectedItemPosition + " \"" + selectedText() + "\" items=" + (Adapter?.Count ?? 0);
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { Host.Invalidate(); }
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context contextM;
        readonly List<T> items;
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) { contextM = context; items = objects.ToList(); }
        /// <summary>
        /// This stub ignores the flag, and Clear and Add never notify. Android's ArrayAdapter by
        /// default calls NotifyDataSetChanged after each change.
        /// </summary>
        public void SetNotifyOnChange(bool notifyOnChange) { }
        public void Clear() { items.Clear(); }
        public void Add(T item) { items.Add(item); }
        public override int Count { get { return items.Count; } }
        public override Java.Lang.Object GetItem(int position) { return new Java.Lang.String(items[position].ToString()); }
        public override long GetItemId(int position) { return position; }
        /// <summary>
        /// This stub builds a new TextView on each call and ignores both convertView and the
        /// resource id given to the constructor. Android inflates that resource and can reuse
        /// convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) { return new TextView(contextM) { Text = items[position].ToString() }; }
    }
}

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence { }

    public interface ITextWatcher : Android.Runtime.IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideKeyEvent(WebView view, KeyEvent e) { return false; }
    }

    /// <summary>A page: the text of what it loaded, as a plain box; the phone reports each page.</summary>
    public class WebView : View
    {
        string urlM = "", textM = "";
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public void SetWebViewClient(WebViewClient client) { }

        public void LoadUrl(string url)
        {
            urlM = url;
            textM = "Loading...";
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                string text;
                try
                {
                    using (var client = new HttpClient())
                        text = pageText(client.GetStringAsync(url).Result);
                }
                catch (Exception e) { text = "Web page not available: " + (e.InnerException ?? e).Message; }
                Post(() => show(text));
            });
        }

        /// <summary>
        /// The encoding is ignored here, so base64 data is not decoded as Android's LoadData does.
        /// </summary>
        public void LoadData(string data, string mimeType, string encoding) { urlM = "data:" + mimeType; show(pageText(data)); }

        void show(string text)
        {
            textM = text;
            Host.Invalidate();
            Host.Report("page: " + urlM + " \"" + text.Split('\n').First() + "\"");
        }

        static string pageText(string html)
        {
            var body = Regex.Replace(html, "<(script|style|head)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(Regex.Replace(body, "\\s+", " "), "<(br|/p|/h\\d|/li|/tr|/div)[^>]*>", "\n", RegexOptions.IgnoreCase);
            body = System.Net.WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", ""));
            return string.Join("\n", body.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        internal override SKColor? boxFill() { return SKColors.White; }
        internal override string boxText() { return textM; }
        internal override string describe() { return base.describe() + " page=" + urlM; }
    }
}
