/*
 * Unit tests of model rules that need no phone: dictionary lookup, message text wrapping, the
 * rating countdown, game XML and accepting invitations. Dictionary tests first point the model at
 * its dictionary info, either through ModelHelper or by setting Dictionary.s_DictInfos to a
 * gzipped stream built in memory. The game XML tests write a game with writeToXmlWriter and read
 * it back into a new Game.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using WordClick.Model;
using Xunit;

namespace WordClick.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData("English", "a", "études")]
        [InlineData("Swedish", "abakus", "öxabäcks")]
        public void DictionaryFindsFirstAndLastWordsAndNoOthers(string name, string first, string last)
        {
            // Each dictionary gets its own temp folder, named after the dictionary.
            ModelHelper.SetDictInfos(Path.Combine(Path.GetTempPath(), "wc-dict-" + name));
            using (var dictionary = new Dictionary())
            {
                dictionary.loadDictionaryIfNeeded(name);
                // containsWord returns the matched word, or an empty string when the word is
                // missing, which is why results are compared as strings.
                Assert.Equal(first, dictionary.containsWord(first));
                Assert.Equal(last, dictionary.containsWord(last));
                Assert.Equal("", dictionary.containsWord("qqqx"));
                Assert.Equal("", dictionary.containsWord("zzzzzzzz"));
                Assert.InRange(dictionary.getLetterValue('a'), 1, 10);
            }
        }

        [Fact]
        public void DictionaryFindsAWordInALongLastLine()
        {
            // A 40-letter word on the final line checks that lookup reaches the end of the data.
            var last = new string('z', 40);
            var packed = new MemoryStream();
            // The gzipped text is an XML header line followed by one word per line. The true flag
            // keeps the MemoryStream open after the writer closes, so its bytes can still be read.
            using (var writer = new StreamWriter(new GZipStream(packed, CompressionMode.Compress, true)))
                writer.Write("<d><l n=\"97\" c=\"1\"/></d>\nab\n" + last + "\n");
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wc-dict-" + Guid.NewGuid().ToString("N"))).FullName;
            // Each open gets a new stream over the same bytes, so the dictionary can read them as
            // often as it needs.
            Dictionary.s_DictInfos = new[] { new DictInfo("English", Path.Combine(dir, "English.Dictionary"), name => new MemoryStream(packed.ToArray())) };
            using (var dictionary = new Dictionary())
            {
                dictionary.loadDictionaryIfNeeded("English");
                Assert.Equal(last, dictionary.containsWord(last));
                Assert.Equal("ab", dictionary.containsWord("ab"));
            }
        }

        [Fact]
        public void EmptyBitmapTakesDrawingWithoutError()
        {
            // The test passes if drawing the blank image onto a zero-width bitmap throws nothing.
            using (var bmp = new System.Drawing.Bitmap(0, 10))
            using (var gr = System.Drawing.Graphics.FromImage(bmp))
                gr.DrawImageUnscaled(ModelHelper.Blank(), new System.Drawing.Point(0, 0));
        }

        [Fact]
        public void SplitStrToFitBreaksAtSpacesCutsLongWordsAndLimitsRows()
        {
            // Every row ends with CRLF, even for empty input, and long words are cut without a
            // space to break at. Existing line feeds are kept as they are, and a row limit of 2
            // keeps only the first two rows.
            Assert.Equal("\r\n", WcMsgBox.s_splitStrToFit(""));
            Assert.Equal("The user name or\r\npassword provided is\r\nincorrect\r\n",
                WcMsgBox.s_splitStrToFit("The user name or password provided is incorrect"));
            Assert.Equal("abcdefghijklmnopqrstuv\r\nwxyz\r\n", WcMsgBox.s_splitStrToFit("abcdefghijklmnopqrstuvwxyz"));
            Assert.Equal("a b\nabcdefghijklmnopqrstu\r\nvwxyz\r\n", WcMsgBox.s_splitStrToFit("a b\nabcdefghijklmnopqrstuvwxyz"));
            Assert.Equal("one\ntwo\n", WcMsgBox.s_splitStrToFit("one\ntwo\nthree\n", 2));
        }

        [Fact]
        public void TimesLeftToRateCountsDownToZeroAndRatingEndsIt()
        {
            // Starting from 2, two decrements reach 0 and each raises the change event, while a
            // third decrement at zero changes nothing. Passing true sets the count to -1 with one
            // more event, and later calls leave it at -1.
            var settings = ModelHelper.NewSettings(timesLeftToRate: 2);
            int events = 0;
            settings.settingsChangedSubmitterM += s => events++;
            settings.decrementAndStoreTimesLeftToRate(false);
            settings.decrementAndStoreTimesLeftToRate(false);
            settings.decrementAndStoreTimesLeftToRate(false);
            Assert.Equal(0, settings.timesLeftToRate);
            Assert.Equal(2, events);
            settings.decrementAndStoreTimesLeftToRate(true);
            settings.decrementAndStoreTimesLeftToRate(false);
            Assert.Equal(-1, settings.timesLeftToRate);
            Assert.Equal(3, events);
        }

        [Fact]
        public void GameXmlCarriesBricksOnlyInBrickStates()
        {
            // One letter brick worth 10 and one doubling brick. The first is marked as selected by
            // this player so the round trip can show that the selection survives.
            var bricks = new[] { new Brick(Brick.Type.CHAR, 'q', 10, Brick.NO_ID), new Brick(Brick.Type.TIMES_TWO, 'x', 0, Brick.NO_ID) }.ToList();
            bricks[0].setSelected(true, Brick.Selector.Me);
            var game = new Game { id = 7, inviter = "ann", invitee = "bob", state = Game.State.RUNNING_BRICKS_TAKEN, inviterScore = 12 };
            game.sendTakenBricks(bricks, 12);
            var read = RoundTrip(game, Game.State.RUNNING_BRICKS_TAKEN, bricks);
            // The letter reads back in upper case and the doubling brick reads back as x2.
            Assert.Equal(new[] { "Q", "x2" }, read.bricks.Select(b => b.getValue()));
            Assert.Equal(new[] { bricks[0].id, bricks[1].id }, read.bricks.Select(b => b.id));
            Assert.True(read.bricks[0].isSelectedByMe());
            Assert.Equal(Brick.Type.TIMES_TWO, read.bricks[1].type);
            Assert.Equal(10, read.bricks[0].score);
            Assert.Equal(12, read.inviterScore);

            // The same game in FINISHED writes no bricks, while its id still comes through.
            var finished = RoundTrip(game, Game.State.FINISHED, bricks);
            Assert.Empty(finished.bricks);
            Assert.Equal(7, finished.id);
        }

        static Game RoundTrip(Game game, Game.State state, System.Collections.Generic.List<Brick> bricks)
        {
            // RoundTrip sets the state on the given game itself, so later calls see the changed
            // state.
            game.state = state;
            var read = new Game();
            read.readFromXmlReader(Xml(game));
            Assert.Equal(state, read.state);
            return read;
        }

        static XmlReader Xml(Game game)
        {
            var sw = new StringWriter();
            using (var xw = XmlWriter.Create(sw))
                game.writeToXmlWriter(xw);
            // The whole game is written to a string first, then read back through a new reader.
            return XmlReader.Create(new StringReader(sw.ToString()));
        }

        [Fact]
        public void WaitingInvitationTakesOnlyAGameThatNamesThisPlayer()
        {
            var game = new Game("ann", "--ANYONE--", "English", WordClick.Model.WordClick.StartLevel.Medium,
                new WebTalker("http://word-game.example/", "ann", "annpass"), "1", "free");
            // After invite, the game waits for any opponent. A game message naming neither player
            // leaves the id at NO_ID, while a message whose invitee is this player is taken, which
            // makes this side the invitee.
            game.invite();
            game.webTalker_messageSubscriber(WebTalker.MessageType.GAME, Xml(new Game { id = 5, inviter = "cid", invitee = "dan", state = Game.State.INVITING }));
            Assert.Equal(Game.NO_ID, game.id);
            game.webTalker_messageSubscriber(WebTalker.MessageType.GAME, Xml(new Game { id = 6, inviter = "bob", invitee = "ann", state = Game.State.INVITING }));
            Assert.Equal(6, game.id);
            Assert.Equal(Game.Role.Invitee, game.getMyRole());
        }
    }
}
