/*
 * Plays offline games on the whole app through PhoneRun. StartOfflineGame applies optional dialog
 * commands before starting, Spell selects a word (true) or a non-word, and a tap at 240 675
 * presses the word button. Tests check the saved prefs file, dictionary files, logged sounds and
 * intents, states after back keys and box taps, and what survives a restart and a raised version
 * code.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using WordClick.Model;
using Xunit;
using State = WordClick.Model.WordClick.State;

namespace WordClick.Tests
{
    public class OfflinePhoneTests
    {
        [Fact]
        public void PlaySavesChoicesAndWordsScoreOrNot()
        {
            using (var run = new PhoneRun())
            {
                run.StartOfflineGame("select dictSpinner 1", "select spinStartLevel 0");
                // The single prefs file holds tab-separated key and value lines. The dialog
                // choices must be saved there, and the chosen dictionary written to files.
                var prefs = File.ReadAllText(Directory.GetFiles(Path.Combine(run.Data, "shared_prefs")).Single());
                Assert.Contains("dictionaryName\tGerman", prefs);
                Assert.Contains("startLevel\t0", prefs);
                Assert.True(File.Exists(Path.Combine(run.Data, "files", "German.Dictionary")));
                // Start level 0 shows as "Level: -1" in the status.
                PhoneRun.Until(() => run.Game.getStatusMessage().getStatusMessage().Contains("Level: -1"));

                var before = run.Game.bricks.getAllBricks().Count;
                var word = run.Spell(true);
                Assert.NotNull(word);
                Assert.Equal(word.Length, run.Game.bricks.getSelectedBricks(Brick.Selector.Me).Count);
                run.Do("tap 240 675");
                Assert.StartsWith("Word:\"" + word + "\"  Score:", run.Game.getStatusMessage().getStatusMessage());
                Assert.True(run.Has("sound: word.wav"));
                // The word's bricks leave the board. The bound leaves 5 bricks of slack for a row
                // that arrives in the meantime.
                Assert.True(run.Game.bricks.getAllBricks().Count <= before - word.Length + 5);

                Assert.NotNull(run.Spell(false));
                run.Do("tap 240 675");
                Assert.True(run.Has("sound: no_word.wav"));
                Assert.Empty(run.Game.bricks.getSelectedBricks(Brick.Selector.Me));

                // At 800x480 the word list sits at the right, so some pixel with x from 600 to 779
                // on row 97 must have a red part below 100.
                run.Do("size 800 480", "wait 300", "shot " + Path.Combine(run.Data, "land.png"));
                using (var bitmap = SKBitmap.Decode(Path.Combine(run.Data, "land.png")))
                    Assert.Contains(Enumerable.Range(600, 180), x => bitmap.GetPixel(x, 97).Red < 100);  // the word list at the right
            }
        }

        [Fact]
        public void LevelEndsNextStartsAndGameOverSharesAndGoesIdle()
        {
            using (var run = new PhoneRun())
            {
                run.StartOfflineGame();
                // Ui runs the call on the UI thread, and the 61-second jump ends level 1.
                run.Ui(() => run.Game.onTimer(DateTime.Now.AddSeconds(61)));
                Assert.Equal(State.RUNNING_LEVEL_FINISHED, run.Game.state);
                run.Do("wait 300");
                Assert.StartsWith("Level 1 finished!", run.Game.msgBoxMgr.wcMsgBoxes.First().message);
                run.TapBox();
                run.Do("wait 300");
                Assert.Equal(State.RUNNING, run.Game.state);
                Assert.Contains("Level: 2", run.Game.getStatusMessage().getStatusMessage());

                run.RunToGameOver();
                Assert.True(run.Has("sound: fanfare.wav"));
                Assert.StartsWith("Game over!", run.Game.msgBoxMgr.wcMsgBoxes.First().message);
                // In the game-over box, the word-button spot shares the result as plain text
                // through a chooser.
                run.Do("tap 240 675");
                Assert.True(run.Has("intent: android.intent.action.CHOOSER TITLE=Share WordCliq result [android.intent.action.SEND text/plain TEXT=WordCliq - English - Medium"));
                run.TapBox();
                Assert.Equal(State.IDLE, run.Game.state);
                // From IDLE, the same tap starts a new game.
                run.Do("tap 240 675");
                Assert.Equal(State.RUNNING, run.Game.state);
            }
        }

        [Fact]
        public void GameOverBelowHighScorePlaysEndSound()
        {
            // A saved high score of 1000 is not beaten, so the game-over sound plays instead of
            // the fanfare.
            using (var run = new PhoneRun(prefs: p => p.PutInt("highScore", 1000)))
            {
                run.StartOfflineGame();
                run.RunToGameOver();
                Assert.True(run.Has("sound: game_over.wav"));
                Assert.False(run.Has("sound: fanfare.wav"));
            }
        }

        [Fact]
        public void PauseButtonAndAppPauseHoldTheGame()
        {
            using (var run = new PhoneRun())
            {
                run.StartOfflineGame();
                // 449,758 is the pause and play button. A second tap before the pause time has
                // passed keeps the game paused.
                run.Do("tap 449 758", "wait 300");
                Assert.Equal(State.RUNNING_PAUSED, run.Game.state);
                Assert.Contains(" seconds,\r\nby tapping play button", run.Game.msgBoxMgr.wcMsgBoxes.First().message);
                run.Do("tap 449 758");
                Assert.Equal(State.RUNNING_PAUSED, run.Game.state);

                run.Do("key back");
                run.TapBox();
                run.Do("tap 240 675");
                Assert.Equal(State.RUNNING, run.Game.state);
                // Pausing the app pauses the game as well.
                run.Do("pause");
                Assert.Equal(State.RUNNING_PAUSED, run.Game.state);

                // However often the app comes back, one timer chain ticks the game.
                run.Do("resume", "pause", "resume");
                // Reads the UI looper's private queue and counts pending entries whose action
                // belongs to MainView. Repeated resumes must leave exactly one.
                var queue = (System.Collections.IList)typeof(PhoneHost.Looper).GetField("queue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(PhoneHost.Host.Ui);
                int chains = 0;
                run.Ui(() => { lock (queue) chains = queue.Cast<Tuple<DateTime, long, Action>>().Count(x => x.Item3.Target is WordClickAndroid.MainView); });
                Assert.Equal(1, chains);
            }
        }

        [Fact]
        public void SoundSwitchIsSavedAndVolumeKeysChangeVolume()
        {
            using (var run = new PhoneRun())
            {
                run.StartOfflineGame();
                // 30,758 is the sound switch, and its state is saved to prefs at once. With it
                // off, no sound line is logged.
                run.Do("tap 30 758");
                Assert.False(run.Activity.settings.soundIsOn);
                Assert.Contains("soundIsOn\tFalse", File.ReadAllText(Directory.GetFiles(Path.Combine(run.Data, "shared_prefs")).Single()));
                run.Spell(false);
                run.Do("tap 240 675");
                Assert.False(run.Has("sound:"));

                // Turning sound back on and pressing volume down twice gives volume 0.47 in the
                // sound log.
                run.Do("tap 30 758", "key volumedown", "key volumedown");
                run.Spell(false);
                run.Do("tap 240 675");
                Assert.True(run.Has("sound: no_word.wav volume 0.47"));
            }
        }

        [Fact]
        public void BackKeyCancelsGameThenGoesToSettings()
        {
            using (var run = new PhoneRun())
            {
                run.StartOfflineGame();
                // Back during play cancels the game. After its box, back from IDLE returns to the
                // settings dialog in SETUP_GAME.
                run.Do("key back");
                Assert.Equal(State.CANCELED, run.Game.state);
                Assert.StartsWith("Game was canceled!", run.Game.msgBoxMgr.wcMsgBoxes.First().message);
                run.TapBox();
                Assert.Equal(State.IDLE, run.Game.state);
                run.Do("key back", "wait 400");
                Assert.Equal(State.SETUP_GAME, run.Game.state);
                Assert.Contains("SettingsView #playLocalDialog visible", run.Views());
            }
        }

        [Fact]
        public void RatingBoxComesOnceAndOpensStorePage()
        {
            // With one prompt left, the first ended game is followed by the rating box. Its button
            // opens the store page and sets timesLeftToRate to -1, so the box does not come again.
            using (var run = new PhoneRun(prefs: p => p.PutInt("timesLeftToRate", 1)))
            {
                run.StartOfflineGame();
                run.Do("key back");
                run.TapBox();
                Assert.StartsWith("Please take a moment", run.Game.msgBoxMgr.wcMsgBoxes.First().message);
                run.TapBox();
                Assert.True(run.Has("intent: android.intent.action.VIEW market://details?id=com.example.wordgame.free"));
                Assert.Equal(-1, run.Activity.settings.timesLeftToRate);
                run.Do("key back");
                Assert.Equal(State.IDLE, run.Game.state);
                Assert.Empty(run.Game.msgBoxMgr.wcMsgBoxes);
            }
        }

        [Fact]
        public void RestartKeepsSettingsAndNewVersionDeletesDictionaries()
        {
            // One data folder is shared by three runs, so settings and files carry over between
            // them.
            var data = Path.Combine(Path.GetTempPath(), "wc-restart-" + Guid.NewGuid().ToString("N"));
            int score;
            using (var run = new PhoneRun(data))
            {
                run.StartOfflineGame("select spinStartLevel 2");
                Assert.NotNull(run.Spell(true));
                // Scores a word, turns sound off and plays to game over, so a high score and the
                // sound choice are saved.
                run.Do("tap 240 675", "tap 30 758");
                run.RunToGameOver();
                score = run.Activity.settings.highScore;
                Assert.True(score > 0);
            }
            using (var run = new PhoneRun(data))
            {
                var settings = run.Activity.settings;
                Assert.Equal(score, settings.highScore);
                Assert.True(settings.maxLevel >= 10);
                Assert.Equal(WordClick.Model.WordClick.StartLevel.Hard, settings.startLevel);
                Assert.Equal("English", settings.dictionaryName);
                Assert.False(settings.soundIsOn);
                Assert.True(File.Exists(Path.Combine(data, "files", "English.Dictionary")));
            }
            var manifest = Path.Combine(data, "AndroidManifest.xml");
            // The third run uses a copy of the manifest whose versionCode is raised from 1 to 2.
            // On that version, the app's dictionary files are removed.
            File.WriteAllText(manifest, File.ReadAllText(PhoneHost.Host.ManifestPath).Replace("android:versionCode=\"1\"", "android:versionCode=\"2\""));
            PhoneHost.Host.ManifestPath = manifest;
            // The finally block clears ManifestPath so later runs use the default manifest again.
            try
            {
                using (var run = new PhoneRun(data))
                    Assert.Empty(Directory.GetFiles(Path.Combine(data, "files"), "*.Dictionary*"));
            }
            finally { PhoneHost.Host.ManifestPath = null; }
        }
    }
}
