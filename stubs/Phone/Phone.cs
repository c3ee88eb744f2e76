// Stand-in for the phone: starts the app's launcher activity as Android would, shows its content view
// in a window, runs its UI thread, and takes a person's (or a script's) commands, one a line.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PhoneHost;

namespace Phone
{
    public class Phone
    {
        Application appM;

        public Phone(string dataDir, int width = 480, int height = 800)
        {
            Host.DataDir = dataDir;
            Host.Width = width;
            Host.Height = height;
            Host.AppAssembly = Assembly.Load("WordClick");
            Host.Ui = new Looper();
        }

        /// <summary>Creates the application and the activity the manifest attributes mark MainLauncher.</summary>
        public void Start()
        {
            var types = Host.AppAssembly.GetTypes();
            Host.Ui.Run(() =>
            {
                var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                appM = appType == null ? new Application() : (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Host.App = appM;
                appM.OnCreate();
                var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                ActivityHost.Create((Activity)Activator.CreateInstance(launcher));
            });
        }

        static View find(string idName)
        {
            var view = Host.Root?.FindViewById(Host.ResourceId("Id", idName));
            if (view == null) throw new ArgumentException("no view " + idName + " is shown");
            return view;
        }

        static bool shown(View view)
        {
            for (var v = view; v != null; v = v.Parent)
                if (v.Visibility != ViewStates.Visible) return false;
            return true;
        }

        void withActivity(Action<Activity> action)
        {
            if (Host.Activity == null) Host.Report("phone: no activity runs");
            else action(Host.Activity);
        }

        /// <summary>Runs one command line; returns false on quit.</summary>
        public bool Command(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            try
            {
                switch (words[0])
                {
                    case "tap":
                        // A tap here delivers only a Down event, straight to the content view's
                        // OnTouchEvent. On Android a tap is dispatched through the window as a
                        // Down followed by an Up.
                        Host.Ui.Run(() => Host.Content?.OnTouchEvent(new MotionEvent(MotionEventActions.Down, int.Parse(words[1]), int.Parse(words[2]))));
                        break;
                    case "click":
                        Host.Ui.Run(() =>
                        {
                            var button = find(words[1]) as Button;
                            if (button == null || !shown(button) || !button.Enabled) Host.Report("phone: " + words[1] + " can't be clicked");
                            else button.performClick();
                        });
                        break;
                    case "select":
                        Host.Ui.Run(() => ((Spinner)find(words[1])).select(int.Parse(words[2])));
                        break;
                    case "type":
                        Host.Ui.Run(() => ((EditText)find(words[1])).Text = string.Join(" ", words.Skip(2)));
                        break;
                    case "key":
                        var code = words[1] == "back" ? Keycode.Back : words[1] == "volumeup" ? Keycode.VolumeUp : Keycode.VolumeDown;
                        Host.Ui.Run(() => withActivity(a =>
                        {
                            // Only the Down event goes through DispatchKeyEvent, and the Up event
                            // calls OnKeyUp directly. Android routes both through
                            // DispatchKeyEvent.
                            a.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code));
                            a.OnKeyUp(code, new KeyEvent(KeyEventActions.Up, code));
                        }));
                        break;
                    case "size":
                        Host.Ui.Run(() =>
                        {
                            Host.Width = int.Parse(words[1]);
                            Host.Height = int.Parse(words[2]);
                            Host.RequestLayout();
                            // The activity always gets OnConfigurationChanged with an empty
                            // Configuration. Android instead recreates the activity unless its
                            // manifest declares it handles the change, and it passes the new
                            // configuration.
                            withActivity(a => a.OnConfigurationChanged(new Android.Content.Res.Configuration()));
                        });
                        break;
                    case "pause":
                        Host.Ui.Run(() => withActivity(a => { ActivityHost.Pause(a); Host.SetWindowVisibility(ViewStates.Gone); }));
                        break;
                    case "resume":
                        Host.Ui.Run(() => withActivity(a => { ActivityHost.Resume(a); Host.SetWindowVisibility(ViewStates.Visible); }));
                        break;
                    case "broadcast":
                        var intent = new Intent(words[1]);
                        foreach (var pair in words.Skip(2).Select(w => w.Split('=', 2))) intent.PutExtra(pair[0], pair[1]);
                        Host.Ui.Run(() => Host.Broadcast(appM, intent));
                        break;
                    case "wait":
                        Thread.Sleep(int.Parse(words[1]));
                        break;
                    case "views":
                        Host.Ui.Run(() => printTree(Host.Root, 0));
                        break;
                    case "shot":
                        Host.Ui.Run(() => Host.Shot(words[1]));
                        Host.Report("shot: " + words[1]);
                        break;
                    case "quit":
                        Host.Ui.Run(() => { if (Host.Activity != null) ActivityHost.Destroy(Host.Activity); });
                        return false;
                    default:
                        Host.Report("phone: unknown command " + words[0]);
                        break;
                }
            }
            catch (Exception e)
            {
                Host.Report("phone: " + (e.InnerException ?? e).Message);
            }
            return true;
        }

        static void printTree(View view, int depth)
        {
            if (view == null) { Host.Report("views: none"); return; }
            Host.Report(new string(' ', depth * 2) + view.describe());
            if (view is ViewGroup group)
                foreach (var child in group.children) printTree(child, depth + 1);
        }

        public static int Main(string[] args)
        {
            string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "phone");
            int width = 480, height = 800;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data") data = args[++i];
                if (args[i] == "--size") { var wh = args[++i].Split('x'); width = int.Parse(wh[0]); height = int.Parse(wh[1]); }
            }
            var phone = new Phone(data, width, height);
            phone.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
                if (!phone.Command(line)) return 0;
            phone.Command("quit");
            return 0;
        }
    }
}
