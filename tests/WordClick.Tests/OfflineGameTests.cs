/*
 * Plays solo games against the model directly. StartSolo takes a game through logon, setup and
 * running and gives it one timer tick. Tests then add crafted rows from Row, tap bricks found by
 * value and press the word button. They check status text, sounds, level and game-end states, the
 * saved high score and pause timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WordClick.Model;
using Xunit;
using WC = WordClick.Model.WordClick;
using static WordClick.Tests.ModelHelper;

namespace WordClick.Tests
{
    public class OfflineGameTests
    {
        /// <summary>
        /// The digit '2' becomes a TIMES_TWO brick and every other char a CHAR brick worth 1, all
        /// with NO_ID. Each brick is also recorded in crafted so Find can pick it later.
        /// </summary>
        static List<Brick> Row(string letters)
        {
            var row = letters.Select(ch => ch == '2' ? new Brick(Brick.Type.TIMES_TWO, 'x', 0, Brick.NO_ID)
                                                     : new Brick(Brick.Type.CHAR, ch, 1, Brick.NO_ID)).ToList();
            crafted.AddRange(row);
            return row;
        }

        /// <summary>
        /// Shared across tests and never cleared, which is why Find also requires the brick to be
        /// on this game's board.
        /// </summary>
        static List<Brick> crafted = new List<Brick>();

        static Brick Find(WC wc, string value)
        {
            // Takes the first crafted brick with this value that is on the board and not yet
            // selected by me, so two taps on "A" pick two different bricks. First throws when none
            // matches.
            return crafted.First(b => b.getValue() == value && !b.isSelectedByMe() && wc.bricks.getAllBricks().Contains(b));
        }

        static void Tap(WC wc, Brick brick, DateTime now) { wc.onTouch(Scene, Center(brick.rect), now); }

        /// <summary>
        /// Button 0 is the word button.
        /// </summary>
        static void Word(WC wc, DateTime now) { wc.onTouch(Scene, Center(wc.getBtnRect(Scene, 0)), now); }

        static WC StartSolo(Settings settings, List<WC.SoundIds> sounds, out DateTime t0)
        {
            var wc = NewGame(settings, sounds);
            wc.changeToStateSetupGameLogon(WC.GameType.Offline);
            wc.changeToStateSetup();
            t0 = DateTime.Now;
            wc.changeToStateRunning();
            Assert.Equal(WC.State.RUNNING, wc.state);
            // The first tick, one second in. At the start level used here, the board must report 3
            // bricks per row.
            wc.onTimer(t0.AddSeconds(1));
            Assert.Equal(3, wc.bricks.getMaxBricksInRow());
            return wc;
        }

        [Fact]
        public void SoloGameScoresWordsAndRejectsOthers()
        {
            var sounds = new List<WC.SoundIds>();
            var wc = StartSolo(NewSettings(), sounds, out var t0);
            wc.bricks.addGeneratedRow(Row("CAT2Q"), t0);
            wc.bricks.addGeneratedRow(Row("CATAZ"), t0);
            // Just before the next row is due, the rows have slid below the hidden top strip.
            var now = t0.AddSeconds(7.9);
            wc.onTimer(now);
            Render(wc, now);

            // The TIMES_TWO brick's value reads "x2".
            foreach (var v in new[] { "C", "A", "T", "x2" }) Tap(wc, Find(wc, v), now);
            Word(wc, now);
            // 3 letters of value 1, a length bonus of 1, doubled.
            Assert.Equal("Word:\"cat\"  Score:8", wc.getStatusMessage().getStatusMessage());
            Assert.Equal(WC.SoundIds.WORD_ID, sounds.Last());
            // The used doubling brick leaves the board, and only one of the two C bricks is left.
            Assert.DoesNotContain(crafted, b => b.getValue() == "x2" && wc.bricks.getAllBricks().Contains(b));
            Assert.Single(crafted, b => b.getValue() == "C" && wc.bricks.getAllBricks().Contains(b));

            Render(wc, now);
            foreach (var v in new[] { "C", "A", "T" }) Tap(wc, Find(wc, v), now);
            Word(wc, now);
            // Spelling cat again from the second row is refused as already used, and the selection
            // is cleared.
            Assert.Equal("Word:\"cat\" is already used!", wc.getStatusMessage().getStatusMessage());
            Assert.Empty(wc.bricks.getSelectedBricks(Brick.Selector.Me));

            // Q then Z is not a word: the no-word sound plays and the selection is cleared.
            foreach (var v in new[] { "Q", "Z" }) Tap(wc, Find(wc, v), now);
            Word(wc, now);
            Assert.Equal(WC.SoundIds.NO_WORD_ID, sounds.Last());
            Assert.Empty(wc.bricks.getSelectedBricks(Brick.Selector.Me));

            // A single letter is refused as well, and the score stays at 8.
            Tap(wc, Find(wc, "A"), now);
            Word(wc, now);
            Assert.Empty(wc.bricks.getSelectedBricks(Brick.Selector.Me));
            Assert.Contains("Score: 8 (8)", ScoreLine(wc, now));
        }

        /// <summary>
        /// Ticks three seconds past now, after which the status shows the score line instead of the
        /// last word message.
        /// </summary>
        static string ScoreLine(WC wc, DateTime now)
        {
            wc.onTimer(now.AddSeconds(3));
            return wc.getStatusMessage().getStatusMessage();
        }

        [Fact]
        public void LevelsEndAndNextStartsThenGameEndsWithHighScore()
        {
            var sounds = new List<WC.SoundIds>();
            var settings = NewSettings();
            int saved = -1;
            // Records the high score handed to settingsChangedSubmitterM when the settings change.
            settings.settingsChangedSubmitterM += s => saved = s.highScore;
            var wc = StartSolo(settings, sounds, out var t0);
            wc.bricks.addGeneratedRow(Row("CATQZ"), t0);
            wc.onTimer(t0.AddSeconds(7.9));
            Render(wc, t0.AddSeconds(7.9));
            foreach (var v in new[] { "C", "A", "T" }) Tap(wc, Find(wc, v), t0.AddSeconds(7.9));
            Word(wc, t0.AddSeconds(7.9));

            // 61 seconds after the start, level 1 ends. The point 240,460 then taps the message
            // box's button.
            wc.onTimer(t0.AddSeconds(61));
            Assert.Equal(WC.State.RUNNING_LEVEL_FINISHED, wc.state);
            // A tap on the box's button starts the next level in solo play.
            wc.onTouch(Scene, new System.Drawing.Point(240, 460), t0.AddSeconds(62));
            Assert.Equal(WC.State.RUNNING, wc.state);
            // The -3 offsets ScoreLine's three seconds, so the tick lands at the current time.
            Assert.Contains("Level: 2", ScoreLine(wc, DateTime.Now.AddSeconds(-3)));

            // Rows come in until a column is full at a row advance.
            void RunToEnd()
            {
                var t = DateTime.Now;
                // Up to 59 steps two seconds apart, each a tap at 0,0 and a timer tick, stop as
                // soon as the state leaves RUNNING.
                for (int i = 1; i < 60 && wc.state == WC.State.RUNNING; i++)
                {
                    wc.onTouch(Scene, new System.Drawing.Point(0, 0), t.AddSeconds(i * 2));
                    wc.onTimer(t.AddSeconds(i * 2));
                }
                Assert.Equal(WC.State.FINISHED, wc.state);
            }
            RunToEnd();
            Assert.Equal(WC.SoundIds.FANFARE_ID, sounds.Last());
            // Cat scored 3 letters plus a bonus of 1 with no doubling, so 4 is both passed to the
            // handler and kept in settings.
            Assert.Equal(4, saved);
            Assert.Equal(4, settings.highScore);

            // A later game below that high score keeps its own game-over text.
            wc.onTouch(Scene, new System.Drawing.Point(240, 460), DateTime.Now);
            // After the box's button, the word button brings the game back to RUNNING for a second
            // game.
            Word(wc, DateTime.Now);
            Assert.Equal(WC.State.RUNNING, wc.state);
            RunToEnd();
            // 200 seconds on, the game-over box shows this game's 0 against the kept high score of
            // 4.
            wc.onTimer(DateTime.Now.AddSeconds(200));
            Assert.StartsWith("Game over!\r\nYour score: 0\r\nHigh score: 4", wc.msgBoxMgr.wcMsgBoxes.First().message);
        }

        [Fact]
        public void PauseHoldsThirtySecondsAndReshufflesOnResume()
        {
            var wc = StartSolo(NewSettings(), new List<WC.SoundIds>(), out var t0);
            var now = t0.AddSeconds(2);
            Render(wc, now);
            var before = wc.bricks.getAllBricks().Select(b => b.getValue()).ToList();
            var btn = wc.getBtnRect(Scene, 1);
            // The point lies one third of the height in from the right edge of button 1, centred
            // vertically, where the pause and play control is.
            var play = new System.Drawing.Point((int)(btn.Right - btn.Height / 3), (int)(btn.Top + btn.Height / 2));
            wc.onTouch(Scene, play, now);
            Assert.Equal(WC.State.RUNNING_PAUSED, wc.state);
            wc.onTimer(now.AddSeconds(10));
            // Ten seconds into the pause, the box counts down the remaining 20 of 30 seconds.
            Assert.Contains("in 20 seconds", wc.msgBoxMgr.wcMsgBoxes.First().message);
            // A tap before the 30 seconds have passed leaves the game paused.
            wc.onTouch(Scene, play, now.AddSeconds(10));
            Assert.Equal(WC.State.RUNNING_PAUSED, wc.state);
            wc.onTimer(now.AddSeconds(31));
            wc.onTouch(Scene, play, now.AddSeconds(31));
            Assert.Equal(WC.State.RUNNING, wc.state);
            // The brick values differ after resuming, which shows the board was reshuffled.
            Assert.NotEqual(before, wc.bricks.getAllBricks().Select(b => b.getValue()).ToList());
        }
    }
}
