// Stand-in for Android.App (Xamarin's Mono.Android): the activity's lifecycle as the phone drives it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using PhoneHost;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; private set; }
        public string[] Categories { get; set; }
    }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
    }

    public class Service : Context { }

    public class Activity : Context
    {
        public Application Application { get { return Host.App; } }
        public LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }
        internal bool finishedM;

        /// <summary>
        /// Ignores the feature and always returns true; Android returns whether the feature could
        /// be turned on.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) { return true; }
        public void SetContentView(View view) { Host.SetContentView(view); }
        public T FindViewById<T>(int id) where T : View { return (T)Host.Root?.FindViewById(id); }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPause() { }
        protected virtual void OnResume() { }
        protected virtual void OnDestroy() { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual bool DispatchKeyEvent(KeyEvent e) { return false; }
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            Finish();
            return true;
        }

        public void Finish()
        {
            if (finishedM) return;
            finishedM = true;
            Host.Ui.Post(() =>
            {
                performDestroy();
                Host.SetContentView(null);
                Host.Report("activity: finished");
            });
        }

        /// <summary>
        /// Goes straight from OnCreate to OnResume. This stub has no OnStart or OnStop, which
        /// Android calls in between.
        /// </summary>
        internal void performCreate() { OnCreate(null); OnResume(); }
        internal void performPause() { OnPause(); }
        internal void performResume() { OnResume(); }
        internal void performDestroy() { finishedM = true; OnPause(); OnDestroy(); Host.Activity = null; }
    }

    /// <summary>The phone's part in the activity's lifecycle.</summary>
    public static class ActivityHost
    {
        public static void Create(Activity activity) { Host.Activity = activity; activity.performCreate(); }
        public static void Pause(Activity activity) { activity.performPause(); }
        public static void Resume(Activity activity) { activity.performResume(); }
        public static void Destroy(Activity activity) { activity.performDestroy(); }
    }

    public class Notification : Java.Lang.Object
    {
        readonly string tickerM;
        string titleM, textM;
        public Notification(int icon, string tickerText) { tickerM = tickerText; }
        public Android.Net.Uri Sound { get; set; }
        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            titleM = contentTitle;
            textM = contentText;
        }
        internal string describe() { return tickerM + " (" + titleM + ": " + textM + ") sound " + Sound; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// The id is ignored, so a second Notify with the same id is reported again; Android would
        /// replace the earlier notification.
        /// </summary>
        public void Notify(int id, Notification notification) { Host.Report("notification: " + notification.describe()); }
    }

    [Flags] public enum PendingIntentFlags { None = 0 }

    public class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent(); }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningTaskInfo : Java.Lang.Object
        {
            public ComponentName BaseActivity;
        }

        /// <summary>The task of the activity while it runs; none once it has finished.</summary>
        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            // maxNum is ignored and at most the current activity's task is listed, whereas Android
            // caps the list at maxNum.
            var tasks = new List<RunningTaskInfo>();
            if (Host.Activity != null && !Host.Activity.finishedM)
                tasks.Add(new RunningTaskInfo { BaseActivity = new ComponentName(Host.PackageName, Host.Activity.GetType().FullName) });
            return tasks;
        }
    }
}

namespace Android.Content
{
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; private set; }
        public string ClassName { get; private set; }
    }
}
