/*
 * Runs the phone host in the test process and gives tests a small driver for it. Commands go to
 * the phone as text, and every line the host reports is appended to Lines under a lock. Until
 * polls a condition until it holds or the time runs out. Each new PhoneRun replaces the shared
 * Host.Report callback, and the assembly attribute turns off parallel test runs. The game helpers
 * work on the UI thread through Ui: they find bricks that spell a word from the gzipped dictionary
 * assets, touch those bricks, and step the game clock to the end of the game.
 */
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
        /// <summary>
        /// Every line the host reports, in order; the list is locked on each access here.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public readonly string Data;
        readonly Phone.Phone phone;

        public PhoneRun(string data = null, Action<Android.Content.ISharedPreferencesEditor> prefs = null)
        {
            // Without a given folder, each run gets a fresh temp folder, so settings saved by
            // earlier runs don't carry over.
            Data = data ?? Path.Combine(Path.GetTempPath(), "wc-phone-" + Guid.NewGuid().ToString("N"));
            Host.Report = line => { lock (Lines) Lines.Add(line); };
            phone = new Phone.Phone(Data);
            // Preferences are written and committed before Start so the app reads them on its
            // first launch. The push test uses this for saved credentials.
            if (prefs != null)
            {
                var editor = new Android.Content.Context().GetSharedPreferences(Host.PackageName + "_preferences", 0).Edit();
                prefs(editor);
                editor.Commit();
            }
            phone.Start();
            // The constructor returns only once the activity exists and the game is in STARTUP, so
            // tests can send commands at once.
            Until(() => Game != null && Game.state == WordClick.Model.WordClick.State.STARTUP);
        }

        public WcBaseActivity Activity { get { return (WcBaseActivity)Host.Activity; } }
        public WordClick.Model.WordClick Game { get { return Activity?.wordClick; } }

        public void Do(params string[] commands) { foreach (var c in commands) phone.Command(c); }

        /// <summary>
        /// Returns just the lines added while these commands ran, by remembering the count before
        /// them and skipping that many afterwards.
        /// </summary>
        public List<string> Printed(params string[] commands)
        {
            int from;
            lock (Lines) from = Lines.Count;
            Do(commands);
            lock (Lines) return Lines.Skip(from).ToList();
        }

        /// <summary>
        /// Sends the views command and joins its output with newlines, which is why tests can match
        /// text that spans two lines.
        /// </summary>
        public string Views() { return string.Join("\n", Printed("views")); }

        public bool Has(string text) { lock (Lines) return Lines.Any(l => l.Contains(text)); }

        /// <summary>
        /// Polls every 50 ms. On timeout the assertion fails with "timed out" instead of returning,
        /// so with the default 10000 ms there are about 200 checks before failure.
        /// </summary>
        public static void Until(Func<bool> condition, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Quit goes to the phone, and the logoff test relies on it removing the user from the
        /// server.
        /// </summary>
        public void Dispose() { phone.Command("quit"); }

        public void Ui(Action action) { Host.Ui.Run(action); }

        /// <summary>Taps the message box's button once the box has been shown long enough to take touches.</summary>
        public void TapBox()
        {
            Until(() =>
            {
                lock (WordClick.Model.WcMsgBoxMgr.s_lock)
                {
                    var box = Game.msgBoxMgr.wcMsgBoxes.FirstOrDefault();
                    // A showMsgTime of zero ticks means the box has not been shown yet. The
                    // manager's lock keeps the list from changing while it is read.
                    return box != null && box.showMsgTime.Ticks != 0 && box.showMsgTime.AddSeconds(1.6) < DateTime.Now;
                }
            });
            Do("tap 240 460");
        }

        /// <summary>"Play offline", then "Play!" on the settings page, after the given setup commands.</summary>
        public void StartOfflineGame(params string[] setup)
        {
            Do("tap 240 675", "wait 400");
            Do(setup);
            Do("tap 240 675");
            // The same readiness check as in the online test: the game is running with a row of at
            // least three bricks.
            Until(() => Game.state == WordClick.Model.WordClick.State.RUNNING && Game.bricks.getMaxBricksInRow() >= 3);
            Do("wait 300");
        }

        static readonly Dictionary<string, List<string>> words = new Dictionary<string, List<string>>();

        /// <summary>
        /// Loads each dictionary once and caches it. The first line is skipped, and only words of
        /// two to four letters are kept so they can be spelled from a few shown bricks.
        /// </summary>
        static List<string> Words(string name)
        {
            if (!words.ContainsKey(name))
                using (var reader = new StreamReader(new System.IO.Compression.GZipStream(File.OpenRead(Path.Combine(ModelHelper.AssetsDir, name + ".Dictionary.compr")), System.IO.Compression.CompressionMode.Decompress)))
                    words[name] = reader.ReadToEnd().Split('\n').Skip(1).Where(w => w.Length >= 2 && w.Length <= 4).ToList();
            return words[name];
        }

        /// <summary>Bricks shown below the hidden top strip that spell a word of the dictionary, or a word that isn't one.</summary>
        public static List<WordClick.Model.Brick> FindWord(WordClick.Model.WordClick game, string dictionaryName, bool realWord, out string spelled)
        {
            spelled = null;
            // Only letter bricks whose centre lies below y 70 count as shown.
            var shown = game.bricks.getAllBricks().Where(b => b.type == WordClick.Model.Brick.Type.CHAR && b.rect.Top + b.rect.Height / 2 > 70).ToList();
            // For a real word, the candidates are dictionary words, longest first. Otherwise they
            // are three fixed letter pairs plus every ordered pair of shown letters, with anything
            // found in English or in the chosen dictionary removed.
            var candidates = realWord ? Words(dictionaryName).OrderByDescending(w => w.Length) : new List<string> { "qx", "zq", "xq" }
                .Concat(shown.SelectMany(a => shown.Where(b => b != a).Select(b => (a.getValue() + b.getValue()).ToLower()))).Where(w => !Words("English").Contains(w) && !Words(dictionaryName).Contains(w));
            // Greedy match: each letter takes the first unused brick with that letter, ignoring
            // case, and a word counts only if every letter found a brick. For example, "ab" with
            // A, C and B shown picks A, then B.
            foreach (var word in candidates)
            {
                var left = shown.ToList();
                var picked = new List<WordClick.Model.Brick>();
                foreach (var ch in word)
                {
                    var brick = left.FirstOrDefault(b => b.getValue().ToLower() == ch.ToString());
                    if (brick == null) break;
                    picked.Add(brick);
                    left.Remove(brick);
                }
                if (picked.Count == word.Length) { spelled = word; return picked; }
            }
            // Returns null when no candidate can be built, and spelled stays null too.
            return null;
        }

        public static System.Drawing.Point Center(WordClick.Model.Brick b) { return ModelHelper.Center(b.rect); }

        /// <summary>Spells a word of the dictionary from the letter bricks shown, or a word that isn't one.</summary>
        public string Spell(bool realWord)
        {
            string spelled = null;
            // Runs on the UI thread. Each picked brick gets one touch-down event at its centre, in
            // spelling order.
            Ui(() =>
            {
                var picked = FindWord(Game, Activity.settings.dictionaryName, realWord, out spelled);
                if (picked != null)
                    foreach (var p in picked.Select(Center)) Host.Content.OnTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, p.X, p.Y));
            });
            return spelled;
        }

        /// <summary>Runs the game's clock on in steps until the game is over (a column full at a row advance).</summary>
        public void RunToGameOver()
        {
            Ui(() =>
            {
                var t = DateTime.Now;
                // Each step sets the clock half a second further from the start, for up to 199
                // steps (99.5 seconds of game time), and stops as soon as the state leaves
                // RUNNING.
                for (int i = 1; i < 200 && Game.state == WordClick.Model.WordClick.State.RUNNING; i++) Game.onTimer(t.AddSeconds(i * 0.5));
            });
            // Fails if the game is still running after all the steps.
            Assert.Equal(WordClick.Model.WordClick.State.FINISHED, Game.state);
        }
    }
}
