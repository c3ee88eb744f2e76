// Stand-in for Android.Content, Android.OS, Android.Net and Android.Preferences (Xamarin's Mono.Android).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using PhoneHost;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public Context BaseContext { get { return this; } }
        public string PackageName { get { return Host.PackageName; } }
        public PackageManager PackageManager { get { return new PackageManager(); } }
        public Resources Resources { get { return new Resources(); } }
        public AssetManager Assets { get { return new AssetManager(); } }
        /// <summary>
        /// Each call reads the file into a new object, so callers share no uncommitted edits.
        /// Android hands out one shared instance per name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return SharedPreferences.Get(name); }
        public Java.IO.File GetFileStreamPath(string name) { return new Java.IO.File(Path.Combine(Host.FilesDir, name)); }
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case "notification": return new Android.App.NotificationManager();
                case "audio": return new Android.Media.AudioManager();
                case ActivityService: return new Android.App.ActivityManager();
            }
            // An unknown name throws here, whereas Android's getSystemService returns null for a
            // name it does not know.
            throw new ArgumentException("No system service " + name);
        }
        /// <summary>
        /// Only reports the intent and starts nothing. Android would launch the target or throw
        /// ActivityNotFoundException.
        /// </summary>
        public virtual void StartActivity(Intent intent) { Host.Report("intent: " + intent.describe()); }
        public virtual void SendBroadcast(Intent intent) { Host.Broadcast(this, intent); }
    }

    public enum FileCreationMode { Private = 0 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type.FullName; }
        public string Action { get; private set; }
        public string Component { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();
        Intent targetM;
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string value) { Extras.values[name] = value; return this; }
        public string GetStringExtra(string name) { string v; return Extras.values.TryGetValue(name, out v) ? v : null; }
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser) { targetM = target };
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }
        internal string describe()
        {
            var parts = new List<string> { Action ?? Component };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add(Type);
            parts.AddRange(Extras.values.Select(kv => kv.Key.Replace("android.intent.extra.", "") + "=" + kv.Value.Replace("\r", "").Replace("\n", "\\n")));
            if (targetM != null) parts.Add("[" + targetM.describe() + "]");
            return string.Join(" ", parts);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    /// <summary>Preferences kept in a file of the phone's data folder: a line a key, type, key and value.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string fileM;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string name)
        {
            var dir = Path.Combine(Host.DataDir, "shared_prefs");
            Directory.CreateDirectory(dir);
            fileM = Path.Combine(dir, name + ".txt");
            if (File.Exists(fileM))
                foreach (var line in File.ReadAllLines(fileM).Select(l => l.Split('\t')))
                    values[line[1]] = line[0] == "int" ? int.Parse(line[2]) : line[0] == "bool" ? bool.Parse(line[2]) : (object)Uri.UnescapeDataString(line[2]);
        }

        public static ISharedPreferences Get(string name) { return new SharedPreferences(name); }

        T get<T>(string key, T defValue) { object v; lock (values) return values.TryGetValue(key, out v) && v is T ? (T)v : defValue; }
        public string GetString(string key, string defValue) { return get(key, defValue); }
        public int GetInt(string key, int defValue) { return get(key, defValue); }
        public bool GetBoolean(string key, bool defValue) { return get(key, defValue); }
        /// <summary>
        /// The editor is the preferences object itself, so a Put is visible to Get at once, before
        /// Commit. Android's editor holds its changes until commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() { return this; }
        ISharedPreferencesEditor put(string key, object value) { lock (values) values[key] = value; return this; }
        public ISharedPreferencesEditor PutString(string key, string value) { return put(key, value); }
        public ISharedPreferencesEditor PutInt(string key, int value) { return put(key, value); }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { return put(key, value); }
        public bool Commit()
        {
            lock (values)
                File.WriteAllLines(fileM, values.Select(kv => (kv.Value is int ? "int" : kv.Value is bool ? "bool" : "string") + "\t" + kv.Key + "\t" +
                    (kv.Value is string ? Uri.EscapeDataString((string)kv.Value) : kv.Value.ToString())));
            return true;
        }
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    public enum ScreenOrientation { Unspecified = -1 }
    [Flags] public enum PackageInfoFlags { None = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any package name gives the host's version code; Android throws NameNotFoundException for
        /// a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) { return new PackageInfo { VersionCode = Host.VersionCode }; }
    }
}

namespace Android.Content.Res
{
    public enum Access { Unknown = 0, Random = 1, Streaming = 2, Buffer = 3 }

    public class Configuration : Java.Lang.Object { }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) { return File.OpenRead(Path.Combine(Host.AppDir, "Assets", fileName)); }
        public Stream Open(string fileName, Access accessMode) { return Open(fileName); }
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
        public System.Xml.XmlReader GetXml(int id) { return System.Xml.XmlReader.Create(Host.ResourceFile("layout", id)); }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public Java.Lang.Object Get(string key) { string v; return values.TryGetValue(key, out v) ? new Java.Lang.String(v) : null; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string uriM;
        Uri(string uri) { uriM = uri; }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public override string ToString() { return uriM; }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
        }
    }
}
