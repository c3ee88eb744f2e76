// Stand-in for Android.Media (Xamarin's Mono.Android): there is no speaker, so the phone reports each sound played.
using System.Collections.Generic;
using System.IO;
using Android.Content;
using PhoneHost;

namespace Android.Media
{
    public enum Stream { Music = 3, Notification = 5 }
    public enum RingtoneType { Notification = 2 }

    public class AudioManager : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values for every stream type, where Android reports the device's current and
        /// maximum volume.
        /// </summary>
        public int GetStreamVolume(Stream streamType) { return 10; }
        public int GetStreamMaxVolume(Stream streamType) { return 15; }
    }

    public class SoundPool : Java.Lang.Object
    {
        readonly List<string> sounds = new List<string>();
        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }
        public int Load(Context context, int resId, int priority)
        {
            sounds.Add(Path.GetFileName(Host.ResourceFile("drawable", resId)));
            return sounds.Count;
        }
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            Host.Report(string.Format(System.Globalization.CultureInfo.InvariantCulture, "sound: {0} volume {1:0.##}", sounds[soundID - 1], leftVolume));
            return soundID;
        }
        public void Release() { sounds.Clear(); }
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) { return Android.Net.Uri.Parse("content://settings/system/notification_sound"); }
    }
}
