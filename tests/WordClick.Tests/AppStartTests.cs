/*
 * Drives the whole app through PhoneRun. Each test starts a run and sends it scripted commands
 * through Do, such as taps, keys, waits and screenshots. It then checks the view dump from Views,
 * logged lines through Has, screenshot pixels or the model's state. The prefs callback seeds saved
 * preferences for the run, and every run is disposed at the end of its using block.
 */
using System.Linq;
using SkiaSharp;
using Xunit;
using State = WordClick.Model.WordClick.State;

namespace WordClick.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartScreenShowsDemoButtonsAndBanner()
        {
            using (var run = new PhoneRun())
            {
                // Waits until some brick is selected by the local player, so the screen has
                // settled before the shot is taken.
                PhoneRun.Until(() => run.Game.bricks.getAllBricks().Any(b => b.isSelectedByMe()));
                var shot = System.IO.Path.Combine(run.Data, "start.png");
                run.Do("shot " + shot);
                using (var bitmap = SKBitmap.Decode(shot))
                {
                    Assert.Equal(new SKColor(0xC0, 0xC0, 0xC0), bitmap.GetPixel(300, 10));  // the banner, above the game
                    Assert.Equal(new SKColor(60, 180, 75), bitmap.GetPixel(30, 660));        // "Play offline"
                    Assert.NotEqual(new SKColor(60, 180, 75), bitmap.GetPixel(30, 636));     // the scene starts below the banner
                }
                // The grey pixel alone would not prove an ad, so the view dump and the log line
                // tie the area to a loaded 320x50 banner.
                Assert.Contains("AdView #666 visible", run.Views());
                Assert.True(run.Has("ad: banner 320x50 loaded"));
            }
        }

        [Fact]
        public void PlayOfflineShowsSettingsAndHelpAndBackReturns()
        {
            // The saved prefs choose German, start level 2 and a finish score of 500. The spinners
            // must show these choices, while the opponent and finish-score spinners stay disabled
            // here.
            using (var run = new PhoneRun(prefs: p => p.PutString("dictionaryName", "German").PutInt("startLevel", 2).PutInt("multiFinishScore", 500)))
            {
                run.Do("tap 240 675", "wait 500");
                var views = run.Views();
                Assert.Contains("Spinner #dictSpinner visible selected=1 \"German\" items=4", views);
                Assert.Contains("Spinner #spinStartLevel visible selected=2 \"Hard\" items=3", views);
                Assert.Contains("Spinner #spinOpponent visible disabled selected=0 \"--MYSELF--\" items=1", views);
                Assert.Contains("Spinner #spinMultiFinishScore visible disabled selected=1 \"500\" items=3", views);
                Assert.Equal(State.SETUP_GAME, run.Game.state);

                // In the settings dialog, y 757 opens help, which hides the dialog behind a web
                // page. The first back returns to the dialog, and the second leaves setup for
                // STARTUP.
                run.Do("tap 240 757", "wait 500");
                Assert.Contains("SettingsView #playLocalDialog invisible", run.Views());
                Assert.True(run.Has("page: data:text/html \"How to play\""));
                run.Do("key back", "wait 500");
                Assert.Contains("SettingsView #playLocalDialog visible", run.Views());
                Assert.DoesNotContain("WebView", run.Views());
                run.Do("key back", "wait 300");
                Assert.DoesNotContain("SettingsView", run.Views());
                Assert.Equal(State.STARTUP, run.Game.state);
            }
        }

        [Fact]
        public void PlayOnlineShowsLogonWithSavedCredentials()
        {
            using (var run = new PhoneRun(prefs: p => p.PutString("username", "ann").PutString("password", "secret")))
            {
                // On the start screen, the same y 757 spot leads to the logon, whose fields are
                // filled from the saved username and password.
                run.Do("tap 240 757", "wait 500");
                var views = run.Views();
                Assert.Contains("EditText #edittext_username visible \"ann\"", views);
                Assert.Contains("EditText #edittext_password visible \"secret\"", views);
            }
        }

        [Fact]
        public void BackKeyOnStartScreenFinishesActivity()
        {
            using (var run = new PhoneRun())
            {
                // The reference is kept because, once the activity has finished, its wordClick
                // field must be null.
                var activity = run.Activity;
                run.Do("key back", "wait 300");
                Assert.True(run.Has("activity: finished"));
                Assert.Null(activity.wordClick);
                Assert.Contains("views: none", run.Views());
            }
        }
    }
}
