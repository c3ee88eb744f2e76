/*
 * Drives the app end to end against a local game server. Each test starts a ServerRun and a
 * PhoneRun, sends taps, typing and key commands to the phone, then polls the app's state, its
 * printed view tree or the server's report lines until the expected text appears. The using pairs
 * dispose PhoneRun first, so the phone quits before the server stops. The tests cover a failed and
 * then a retried logon, the registration page, the opponents list, an online solo game whose score
 * reaches the scores page, and logging off on quit.
 */
using System.Linq;
using Xunit;
using State = WordClick.Model.WordClick.State;

namespace WordClick.Tests
{
    public class OnlinePhoneTests
    {
        /// <summary>
        /// Shared logon sequence: a tap and a 400 ms wait bring up the credential fields, both
        /// fields are typed, and the last tap submits. It returns without waiting for any result,
        /// so callers poll afterwards.
        /// </summary>
        static void LogonPage(PhoneRun run, string user, string password)
        {
            run.Do("tap 240 757", "wait 400", "type edittext_username " + user, "type edittext_password " + password, "tap 240 675");
        }

        [Fact]
        public void LogonSavesCredentialsOpensOnlineSettingsOrShowsReason()
        {
            using (var server = new ServerRun())
            using (var run = new PhoneRun())
            {
                LogonPage(run, "ann", "wrong");
                // A failed logon shows up only as a message box, so the test polls the box list
                // before reading its text. The expected text carries the line breaks that
                // WcMsgBox.s_splitStrToFit puts in.
                PhoneRun.Until(() => run.Game.msgBoxMgr.wcMsgBoxes.Any());
                Assert.StartsWith("Login failed!\r\n \r\nThe user name or\r\npassword provided is\r\nincorrect", run.Game.msgBoxMgr.wcMsgBoxes.First().message);
                // Only the password is retyped, since the user name field still holds what was
                // typed before.
                run.TapBox();
                run.Do("type edittext_password annpass", "tap 240 675");
                // Matching the spinner's item count together with the button that follows it in
                // the view dump confirms that the opponents list has been filled, here with two
                // items.
                PhoneRun.Until(() => run.Views().Contains("\"--MYSELF--\" items=2\n      Button #btnRefreshOpponents visible \"Refresh opponents\""));
                Assert.Equal("annpass", run.Activity.settings.password);
                var views = run.Views();
                Assert.Contains("Spinner #spinOpponent visible selected=0 \"--MYSELF--\"", views);
                Assert.Contains("Button #btnRefreshOpponents visible \"Refresh opponents\"", views);
                // With the first entry selected, the finish-score spinner is disabled, and picking
                // the entry at index 1 enables it.
                Assert.Contains("Spinner #spinMultiFinishScore visible disabled", views);
                run.Do("select spinOpponent 1", "wait 200");
                Assert.Contains("Spinner #spinMultiFinishScore visible selected", run.Views());
                run.Do("select spinMultiFinishScore 2", "tap 240 675");
                // The test waits for the stored finish score instead of asserting it at once. The
                // server then reports the player as waiting for any opponent.
                PhoneRun.Until(() => run.Activity.settings.multiFinishScore == 1000);
                PhoneRun.Until(() => server.Has("waiting: ann for --ANYONE--"));
            }
        }

        [Fact]
        public void RegistrationPageOpensAndBackReturnsToLogon()
        {
            using (var server = new ServerRun())
            using (var run = new PhoneRun())
            {
                // The same point is tapped twice: the first tap reaches the logon page, and the
                // second opens registration in a web page.
                run.Do("tap 240 757", "wait 400", "tap 240 757");
                PhoneRun.Until(() => run.Has("page: http://word-game.example/Account/Register \"Register\""));
                Assert.Equal(State.SETUP_GAME_REGISTER, run.Game.state);
                // Back must close the web view and return to the logon state, with the logon view
                // shown again.
                run.Do("key back", "wait 400");
                Assert.Equal(State.SETUP_GAME_LOGON, run.Game.state);
                Assert.DoesNotContain("WebView", run.Views());
                Assert.Contains("LogonView", run.Views());
            }
        }

        [Fact]
        public void OpponentsListPlayersLoggedOnAndRefresh()
        {
            using (var server = new ServerRun())
            using (var run = new PhoneRun())
            {
                // A second account logs on directly through WebTalker before the phone does, so
                // the phone's list has three items. A third account that logs on afterwards shows
                // up only after the refresh click, which raises the count to four.
                Assert.True(new WordClick.Model.WebTalker("http://word-game.example/", "bob", "bobpass").logon());
                LogonPage(run, "ann", "annpass");
                PhoneRun.Until(() => run.Views().Contains("\"--MYSELF--\" items=3\n      Button #btnRefreshOpponents visible \"Refresh opponents\""));
                Assert.True(new WordClick.Model.WebTalker("http://word-game.example/", "cid", "cidpass").logon());
                run.Do("click btnRefreshOpponents");
                PhoneRun.Until(() => run.Views().Contains("items=4\n      Button #btnRefreshOpponents visible \"Refresh opponents\""));
                run.Do("select spinOpponent 3");
                Assert.Contains("selected=3 \"cid\"", run.Views());
            }
        }

        [Fact]
        public void OnlineSoloGameScoreReachesServerScoresPage()
        {
            using (var server = new ServerRun())
            using (var run = new PhoneRun())
            {
                LogonPage(run, "ann", "annpass");
                PhoneRun.Until(() => run.Views().Contains("\"Refresh opponents\""));
                run.Do("tap 240 675");
                // Waiting for a row of at least three bricks makes sure letters are on screen
                // before the test spells.
                PhoneRun.Until(() => run.Game.state == State.RUNNING && run.Game.bricks.getMaxBricksInRow() >= 3);
                Assert.True(server.Has("game 1: ann - --MYSELF-- (English)"));
                run.Do("wait 300");
                // A real dictionary word is spelled from the shown bricks; null here would mean no
                // word could be built.
                Assert.NotNull(run.Spell(true));
                run.Do("tap 240 675");
                // RunToGameOver advances the game clock directly, so the game ends without real
                // waiting. The server then reports the finished score, which the test reads as the
                // last space-separated field.
                run.RunToGameOver();
                PhoneRun.Until(() => server.Has("finished: game 1 ann "));
                var score = server.Lines.First(l => l.StartsWith("finished:")).Split(' ').Last();
                Assert.NotEqual("0", score);
                // The game-over box is dismissed before the scores page is opened.
                run.TapBox();
                run.Do("tap 240 757");
                PhoneRun.Until(() => run.Has("page: http://word-game.example/Score?dict=English&user=--ANYONE-- \"Scores - English\""));
                // The score the server recorded must appear on its scores page, and the phone's
                // view dump must show the web view on that page.
                Assert.Contains("ann: " + score, server.Get("Score?dict=English&user=--ANYONE--"));
                Assert.Contains("page=http://word-game.example/Score", run.Views());
            }
        }

        [Fact]
        public void QuitLogsOff()
        {
            using (var server = new ServerRun())
            {
                // PhoneRun is not in a using block here, so Dispose can be called in the middle of
                // the test and the server's user list checked after quit.
                var run = new PhoneRun();
                LogonPage(run, "ann", "annpass");
                PhoneRun.Until(() => run.Views().Contains("\"Refresh opponents\""));
                Assert.Contains("ann", server.Get("game/users"));
                run.Dispose();
                Assert.DoesNotContain("ann", server.Get("game/users"));
            }
        }
    }
}
