/*
 * Builds model games for tests without the phone UI. It points the dictionary list at a fresh
 * folder, fed from compressed dictionaries in the test Assets folder. It gives every picture the
 * model draws a blank image and hooks the sound and message-box callbacks. Scene and Render give
 * the fixed 480x800 layout that the touch tests share, and Center turns a rect into a tap point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using WordClick.Model;
using WC = WordClick.Model.WordClick;

namespace WordClick.Tests
{
    /// <summary>Joins the model as WcBaseActivity does, without the phone.</summary>
    static class ModelHelper
    {
        public static readonly string AssetsDir = Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// Maps each known dictionary name to a file in filesDir and to an opener for its
        /// compressed copy in Assets. It replaces the static s_DictInfos, so every game made
        /// afterwards uses it.
        /// </summary>
        public static void SetDictInfos(string filesDir)
        {
            Directory.CreateDirectory(filesDir);
            Dictionary.s_DictInfos = Dictionary.s_getDictionaryNames()
                .Select(n => new DictInfo(n, Path.Combine(filesDir, n + ".Dictionary"),
                    name => File.OpenRead(Path.Combine(AssetsDir, name + ".Dictionary.compr"))))
                .ToArray();
        }

        /// <summary>
        /// Fills a w by h ARGB bitmap with one color and wraps it as the Image type the model draws
        /// with.
        /// </summary>
        public static System.Drawing.Image Blank(int w = 64, int h = 64, int argb = 0)
        {
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
            using (var canvas = new Android.Graphics.Canvas(bitmap))
            using (var paint = new Android.Graphics.Paint { Color = new Android.Graphics.Color(argb) })
                canvas.DrawRect(new Android.Graphics.Rect(0, 0, w, h), paint);
            return new System.Drawing.Image(bitmap);
        }

        public static Settings NewSettings(int highScore = 0, int timesLeftToRate = 10)
        {
            return new Settings("", "", "--MYSELF--", highScore, 0, "http://word-game.example/", "English", true,
                WC.StartLevel.Medium, timesLeftToRate, 200, false);
        }

        public static WC NewGame(Settings settings, List<WC.SoundIds> sounds)
        {
            // Each game gets its own temp folder named by a new Guid, so dictionaries written for
            // one test never show up in another.
            SetDictInfos(Path.Combine(Path.GetTempPath(), "wc-tests-" + Guid.NewGuid().ToString("N")));
            var wc = new WC(settings, Blank(480, 800));
            wc.soundOnImage = Blank(); wc.soundOffImage = Blank(); wc.gamePauseImage = Blank(); wc.gamePlayImage = Blank();
            WcMsgBoxMgr.s_stopImageM = Blank();
            wc.bricks.greenButton = Blank(); wc.bricks.lightBlueButton = Blank(); wc.bricks.lightGreyButton = Blank();
            // Only redButton gets a real color. DuelTests looks for this red in a rendered pixel
            // to see a brick the opponent has selected.
            wc.bricks.lightRedButton = Blank(); wc.bricks.redButton = Blank(argb: unchecked((int)0xffdc143c)); wc.bricks.yellowButton = Blank();
            // An empty handler serves showCtrlsSubmitterM because no controls exist here, while
            // sound ids go into the caller's list.
            wc.msgBoxMgr.showCtrlsSubmitterM += show => { };
            wc.playSoundsSubmitterM += id => sounds.Add(id);
            return wc;
        }

        /// <summary>
        /// The scene starts 50 px down on an 800 px high screen. All tap positions and button rects
        /// in the model tests are taken against this rectangle.
        /// </summary>
        public static readonly Rectangle Scene = new Rectangle(0, 50, 480, 750);

        public static void Render(WC wc, DateTime now)
        {
            using (var bmp = new Bitmap(480, 800))
            using (var gr = Graphics.FromImage(bmp))
                wc.render(gr, Scene, now);
        }

        /// <summary>
        /// Truncates to ints. For example, Left 10 and Width 25 give x = (int)22.5 = 22.
        /// </summary>
        public static Point Center(RectangleF r)
        {
            return new Point((int)(r.Left + r.Width / 2), (int)(r.Top + r.Height / 2));
        }
    }
}
