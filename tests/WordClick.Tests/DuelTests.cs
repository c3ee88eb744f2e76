/*
 * Runs two model games, ann and bob, in this process against a ServerRun, each logged on for
 * online play. Until ticks both alternately until they agree on rows, selections, removed words,
 * level end and the result. A second test points WebTalker's polling at a small local HTTP
 * listener used as proxy and checks which game ids are passed on. A third checks that a cancel by
 * one side reaches the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WordClick.Model;
using Xunit;
using WC = WordClick.Model.WordClick;
using static WordClick.Tests.ModelHelper;

namespace WordClick.Tests
{
    /// <summary>Two players' games, as two phones join them, talking through the game server stand-in.</summary>
    public class DuelTests
    {
        /// <summary>
        /// Player builds settings naming the opponent, then steps through online logon, setup,
        /// message-handler logon and running, in that order. The message-handler logon must
        /// succeed. Sounds collects every sound id the game plays.
        /// </summary>
        sealed class Player : IDisposable
        {
            public readonly WC Game;
            public readonly List<WC.SoundIds> Sounds = new List<WC.SoundIds>();

            public Player(string user, string opponent)
            {
                // The password is the user name plus "pass". The 1 before the last argument is the
                // finish score that the duel's last part relies on, where NewSettings uses 200.
                var settings = new Settings(user, user + "pass", opponent, 0, 0, "http://word-game.example/", "English", true,
                    WC.StartLevel.Medium, 10, 1, false);
                Game = NewGame(settings, Sounds);
                Game.changeToStateSetupGameLogon(WC.GameType.Online);
                Game.changeToStateSetup();
                Assert.True(Game.logonAndStartMsgHandler());
                Game.changeToStateRunning();
            }

            /// <summary>
            /// Each tick advances the game's timer and then renders it off-screen, as Render in
            /// ModelHelper does.
            /// </summary>
            public void Tick(DateTime now) { Game.onTimer(now); Render(Game, now); }
            /// <summary>
            /// Reads the first message box under the shared message-box lock. It returns an empty
            /// string when no box is shown, so Contains checks simply keep waiting.
            /// </summary>
            public string Box() { lock (WcMsgBoxMgr.s_lock) return Game.msgBoxMgr.wcMsgBoxes.FirstOrDefault()?.message ?? ""; }
            /// <summary>
            /// Locks the game while copying the ids, so the board is not read in the middle of a
            /// change.
            /// </summary>
            public HashSet<int> Ids() { lock (Game) return new HashSet<int>(Game.bricks.getAllBricks().Select(b => b.id)); }
            public void Dispose() { Game.Dispose(); }
        }

        /// <summary>
        /// Checks the condition, then ticks both players with the current time and sleeps 50 ms.
        /// The loop fails with "timed out" once 20 seconds have passed.
        /// </summary>
        static void Until(Player a, Player b, Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                a.Tick(DateTime.Now);
                b.Tick(DateTime.Now);
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void DuelPairsSharesRowsSelectionsWordsLevelsAndEnds()
        {
            using (var server = new ServerRun())
            using (var ann = new Player("ann", "bob"))
            using (var bob = new Player("bob", "ann"))
            {
                Until(ann, bob, () => ann.Game.state == WC.State.RUNNING && bob.Game.state == WC.State.RUNNING);
                Assert.Contains(WC.SoundIds.WORD_ID, ann.Sounds);
                Assert.Contains(WC.SoundIds.WORD_ID, bob.Sounds);
                // Both boards must hold the same set of at least 15 brick ids, which shows the
                // rows reached both sides.
                Until(ann, bob, () => ann.Ids().Count >= 15 && ann.Ids().SetEquals(bob.Ids()));

                // A brick bob selects shows half red on ann's side.
                Until(ann, bob, () => bob.Game.bricks.getAllBricks().Any(x => x.rect.Top > 100));
                Brick selected;
                // Only bricks whose Top is below y 100 are taken, keeping clear of the top of the
                // board.
                lock (bob.Game) selected = bob.Game.bricks.getAllBricks().First(x => x.rect.Top > 100);
                bob.Game.onTouch(Scene, PhoneRun.Center(selected), DateTime.Now);
                Until(ann, bob, () =>
                {
                    using (var bmp = new System.Drawing.Bitmap(480, 800))
                    {
                        Brick mine;
                        lock (ann.Game)
                        {
                            using (var gr = System.Drawing.Graphics.FromImage(bmp))
                                ann.Game.render(gr, Scene, DateTime.Now);
                            mine = ann.Game.bricks.getAllBricks().First(x => x.id == selected.id);
                        }
                        // Samples one pixel 4 px in from the brick's left edge and 6 px above its
                        // bottom. With alpha masked off, it must equal the red that NewGame gives
                        // redButton.
                        var pixel = new int[1];
                        bmp.androidBitmap.GetPixels(pixel, 0, 1, (int)mine.rect.Left + 4, (int)(mine.rect.Top + mine.rect.Height - 6), 1, 1);
                        return (pixel[0] & 0xffffff) == 0xdc143c;
                    }
                });

                // A word ann takes goes from both boards, and bob's count of her score follows.
                string word = null;
                List<Brick> picked = null;
                // Waits until FindWord finds an English word of at least two letters on ann's
                // board, searching under her game's lock.
                Until(ann, bob, () => { lock (ann.Game) picked = PhoneRun.FindWord(ann.Game, "English", true, out word); return picked != null && word.Length >= 2; });
                foreach (var brick in picked) ann.Game.onTouch(Scene, PhoneRun.Center(brick), DateTime.Now);
                // Button 0 is the word button. The status then starts with the word and ends with
                // its score after the last colon, and bob's box must later quote that score.
                ann.Game.onTouch(Scene, Center(ann.Game.getBtnRect(Scene, 0)), DateTime.Now);
                Assert.StartsWith("Word:\"" + word + "\"", ann.Game.getStatusMessage().getStatusMessage());
                var score = ann.Game.getStatusMessage().getStatusMessage().Split(':').Last();
                // Passes once none of ann's taken bricks is left on bob's board.
                Until(ann, bob, () => !picked.Any(p => bob.Ids().Contains(p.id)));

                // The level's end reaches both.
                ann.Game.onTimer(DateTime.Now.AddSeconds(61));
                // Moving ann's clock 61 seconds on ends her level. Bob must then reach the
                // level-finished state showing her score as his opponent's.
                Until(ann, bob, () => bob.Game.state == WC.State.RUNNING_LEVEL_FINISHED && bob.Box().Contains("Opponent score: " + score));
                Assert.Equal(WC.State.RUNNING_LEVEL_FINISHED, ann.Game.state);

                // Past the finish score (1 here) the game ends for both at the next level's first row.
                Until(ann, bob, () => ann.Game.state == WC.State.FINISHED && bob.Game.state == WC.State.FINISHED);
                Until(ann, bob, () => ann.Box().Contains("You won!") && bob.Box().Contains("You lost!"));
                // The server's log must record game 1 finished, with ann holding the word's score
                // and bob 0.
                Assert.True(server.Has("finished: game 1 ann " + score + ", bob 0"));
            }
        }

        [Fact]
        public void PollPassesOnEveryGameMessageOfEachResponse()
        {
            // The server's answers: messages with no prefix, one of them with no game, then a long prefix.
            var bodies = new Queue<string>(new[]
            {
                "<messages><message><order/></message><message><game id=\"1\"/></message><message><game id=\"2\"/></message></messages>",
                "<?xml version=\"1.0\"?><!--" + new string('-', 120).Replace("--", "- ") + "--><messages><message><game id=\"3\"/></message></messages>",
            });
            // A listener on a free loopback port becomes the default web proxy, so WebTalker's
            // requests to the game server address reach the thread below.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new System.IO.StreamReader(stream);
                            // Reads and drops request lines up to the blank line that ends the
                            // headers. A request body is never read.
                            while (reader.ReadLine() != "") { }
                            string body;
                            // Each connection gets the next queued body. Once the queue is empty,
                            // empty bodies follow, each with a 50 ms pause so repeated polls do
                            // not spin.
                            lock (bodies) body = bodies.Count > 0 ? bodies.Dequeue() : "";
                            var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                            stream.Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
                            stream.Write(bytes);
                            if (body == "") Thread.Sleep(50);
                        }
                }
                catch (Exception) { }  // the listener stopped
            }) { IsBackground = true }.Start();

            var ids = new List<int>();
            // A name no other test polls for, so a poll still under way after this test takes nothing of theirs.
            var talker = new WebTalker("http://word-game.example/", "poller", "pollerpass");
            // Every message passed to messageSubmitterM is read into a Game and its id recorded.
            // The order message carries no game, and the exact list below shows it adds nothing.
            talker.messageSubmitterM += (type, reader) => { var game = new Game(); game.readFromXmlReader(reader); lock (ids) ids.Add(game.id); };
            talker.startMessageHandler();
            PhoneRun.Until(() => { lock (ids) return ids.Count >= 3; });
            talker.stopMessageHandler();
            listener.Stop();
            // Ids 1, 2 and 3 in this order show that both games of the first response and the game
            // after the long prefix were all passed on.
            Assert.Equal(new[] { 1, 2, 3 }, ids);
        }

        [Fact]
        public void DuelWithAnyoneIsCanceledForBothByOne()
        {
            using (var server = new ServerRun())
            using (var ann = new Player("ann", "--ANYONE--"))
            using (var bob = new Player("bob", "ann"))
            {
                Until(ann, bob, () => ann.Game.state == WC.State.RUNNING && bob.Game.state == WC.State.RUNNING);
                // Bob cancels with empty text and false. Ann, who asked for anyone, must then
                // reach CANCELED and show the opponent-canceled text.
                bob.Game.changeToStateCanceled("", false);
                Until(ann, bob, () => ann.Game.state == WC.State.CANCELED);
                Assert.StartsWith("Game was canceled!\r\n \r\nGame was canceled\r\nby opponent.", ann.Box());
            }
        }
    }
}
