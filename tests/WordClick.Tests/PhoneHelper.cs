using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PhoneHost;
using WordClickAndroid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WordClick.Tests
{
    /// <summary>The phone stand-in run in this process, with what it prints kept.</summary>
    sealed class PhoneRun : IDisposable
    {
        public readonly List<string> Lines = new List<string>();
        public readonly string Data;
        readonly Phone.Phone phone;

        public PhoneRun(string data = null, Action<Android.Content.ISharedPreferencesEditor> prefs = null)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "wc-phone-" + Guid.NewGuid().ToString("N"));
            Host.Report = line => { lock (Lines) Lines.Add(line); };
            phone = new Phone.Phone(Data);
            if (prefs != null)
            {
                var editor = new Android.Content.Context().GetSharedPreferences(Host.PackageName + "_preferences", 0).Edit();
                prefs(editor);
                editor.Commit();
            }
            phone.Start();
            Until(() => Game != null && Game.state == WordClick.Model.WordClick.State.STARTUP);
        }

        public WcBaseActivity Activity { get { return (WcBaseActivity)Host.Activity; } }
        public WordClick.Model.WordClick Game { get { return Activity?.wordClick; } }

        public void Do(params string[] commands) { foreach (var c in commands) phone.Command(c); }

        public List<string> Printed(params string[] commands)
        {
            int from;
            lock (Lines) from = Lines.Count;
            Do(commands);
            lock (Lines) return Lines.Skip(from).ToList();
        }

        public string Views() { return string.Join("\n", Printed("views")); }

        public bool Has(string text) { lock (Lines) return Lines.Any(l => l.Contains(text)); }

        public static void Until(Func<bool> condition, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose() { phone.Command("quit"); }
    }
}
