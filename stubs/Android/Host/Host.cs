// Stand-in for what Android's system does for an app (part of the Mono.Android stand-in): the app's
// files, its UI thread, the window that shows its content view, and the lines the system shows outside
// the window. The phone (stubs/Phone) sets it up and drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using SkiaSharp;

namespace PhoneHost
{
    public static class Host
    {
        /// <summary>The folder that holds the app's Resources/, Assets/ and Properties/.</summary>
        public static string AppDir = AppContext.BaseDirectory;
        /// <summary>The phone's storage for the app: preferences and files.</summary>
        public static string DataDir = Path.Combine(Path.GetTempPath(), "phone");
        public static string ManifestPath { get { return manifestPathM ?? Path.Combine(AppDir, "Properties", "AndroidManifest.xml"); } set { manifestPathM = value; } }
        static string manifestPathM;
        public static Assembly AppAssembly;
        static readonly object reportLock = new object();
        public static Action<string> Report = line => { lock (reportLock) Console.WriteLine(line); };

        public static Looper Ui;
        public static Application App;
        public static Activity Activity;
        public static int Width = 480, Height = 800;
        /// <summary>The window's decor view, whose child is the activity's content view.</summary>
        public static View Root;
        public static View Content;
        static volatile bool dirtyM, layoutM;
        static SKBitmap frameM;
        static readonly HashSet<View> attached = new HashSet<View>();

        public static string PackageName { get { return XDocument.Load(ManifestPath).Root.Attribute("package").Value; } }
        public static int VersionCode
        {
            get { return int.Parse(XDocument.Load(ManifestPath).Root.Attribute(XName.Get("versionCode", "http://schemas.android.com/apk/res/android")).Value); }
        }

        public static Type ResourceClass { get { return AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Drawable") != null); } }

        /// <summary>The name of the app's resource with this id, in Resource.Kind.</summary>
        public static string ResourceName(string kind, int id)
        {
            var field = ResourceClass.GetNestedType(kind).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == id);
            return field?.Name;
        }

        public static int ResourceId(string kind, string name)
        {
            var field = ResourceClass.GetNestedType(kind).GetField(name);
            if (field == null) throw new KeyNotFoundException("Resource." + kind + "." + name);
            return (int)field.GetValue(null);
        }

        public static string ResourceFile(string folder, int id)
        {
            var name = ResourceName(folder == "drawable" ? "Drawable" : "Layout", id);
            var file = name == null ? null : Directory.GetFiles(Path.Combine(AppDir, "Resources", folder), name + ".*").FirstOrDefault();
            if (file == null) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return file;
        }

        public static string FilesDir { get { var dir = Path.Combine(DataDir, "files"); Directory.CreateDirectory(dir); return dir; } }

        public static void Invalidate() { dirtyM = true; }
        public static void RequestLayout() { layoutM = true; dirtyM = true; }

        /// <summary>Runs after each action on the UI thread: lays out, attaches and draws what changed.</summary>
        internal static void AfterAction()
        {
            if (Root == null) return;
            if (layoutM)
            {
                layoutM = false;
                Root.layout(0, 0, Width, Height);
                attach(Root);
            }
            if (dirtyM) DrawFrame();
        }

        static void attach(View view)
        {
            if (view.Visibility == ViewStates.Gone) return;
            if (attached.Add(view)) view.dispatchWindowVisibility(ViewStates.Visible);
            if (view is ViewGroup group)
                foreach (var child in group.children.ToList()) attach(child);
        }

        internal static void Detach(View view)
        {
            attached.Remove(view);
            if (view is ViewGroup group)
                foreach (var child in group.children) Detach(child);
        }

        /// <summary>The window's visibility changes, as when the app goes to the background and back.</summary>
        public static void SetWindowVisibility(ViewStates visibility)
        {
            if (Root == null) return;
            foreach (var view in attached.ToList()) view.dispatchWindowVisibility(visibility);
        }

        public static void SetContentView(View view)
        {
            Content = view;
            Root = null;
            if (view != null)
            {
                var decor = new FrameLayout(view.Context);
                decor.AddView(view, 0, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent));
                Root = decor;
            }
            attached.Clear();
            RequestLayout();
        }

        public static void DrawFrame()
        {
            dirtyM = false;
            if (frameM == null || frameM.Width != Width || frameM.Height != Height)
            {
                frameM?.Dispose();
                frameM = new SKBitmap(Width, Height);
            }
            using (var canvas = new SKCanvas(frameM))
            {
                canvas.Clear(SKColors.White);
                if (Root != null) Root.drawTree(new Android.Graphics.Canvas(canvas));
            }
        }

        public static void Shot(string file)
        {
            DrawFrame();
            using (var data = frameM.Encode(SKEncodedImageFormat.Png, 90))
            using (var stream = File.Create(file))
                data.SaveTo(stream);
        }

        /// <summary>Delivers a broadcast to the app's receivers whose filter names its action.</summary>
        public static void Broadcast(Context sender, Intent intent)
        {
            Report("broadcast: " + intent.describe());
            // Only the action is matched in this stub. Android's intent resolution also checks a
            // filter's categories and data.
            foreach (var type in AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
                if (type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    Ui.Post(() => receiver.OnReceive(App, intent));
                }
        }
    }

    /// <summary>The app's UI thread: runs posted actions one at a time, in the order they fall due.</summary>
    public class Looper
    {
        readonly List<Tuple<DateTime, long, Action>> queue = new List<Tuple<DateTime, long, Action>>();
        long seqM;
        public readonly Thread Thread;

        public Looper()
        {
            Thread = new Thread(loop) { IsBackground = true, Name = "UI" };
            Thread.Start();
        }

        public void Post(Action action, long delayMs = 0)
        {
            lock (queue)
            {
                // Due times follow the wall clock here. Android's message queue counts delays in
                // uptime, so a change of the system clock does not shift them there.
                queue.Add(Tuple.Create(DateTime.UtcNow.AddMilliseconds(delayMs), seqM++, action));
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Run(Action action)
        {
            if (Thread.CurrentThread == Thread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
        }

        void loop()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    while (true)
                    {
                        var next = queue.OrderBy(x => x.Item1).ThenBy(x => x.Item2).FirstOrDefault();
                        var wait = next == null ? TimeSpan.FromMilliseconds(-1) : next.Item1 - DateTime.UtcNow;
                        if (next != null && wait <= TimeSpan.Zero) { queue.Remove(next); action = next.Item3; break; }
                        Monitor.Wait(queue, wait < TimeSpan.Zero ? Timeout.InfiniteTimeSpan : wait);
                    }
                }
                // An exception from an action is only reported, and the loop goes on with the next
                // action. On Android an uncaught exception on the main thread ends the app's
                // process.
                try { action(); Host.AfterAction(); }
                catch (Exception e) { Host.Report("crash: " + e); }
            }
        }
    }
}
