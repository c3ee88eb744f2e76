/*
 * Checks how the app handles push messages by feeding it broadcasts whose action starts with the
 * GCM prefix, then reading the host's log and broadcast lines. Registration reaches the server
 * only when credentials were saved. Incoming messages are rebroadcast inside the app while it
 * runs, and they become a notification only after back has been pressed, and only for invites. An
 * unregistration triggers a new registration, and errors are logged at a level that depends on
 * their kind.
 */
using System.Linq;
using Xunit;

namespace WordClick.Tests
{
    public class PushTests
    {
        /// <summary>
        /// Prefix of the push broadcasts; the tests append RECEIVE or REGISTRATION and key=value
        /// extras.
        /// </summary>
        const string GCM = "broadcast com.google.android.c2dm.intent.";

        [Fact]
        public void RegistrationAtStartReachesServerOnlyWithSavedCredentials()
        {
            using (var server = new ServerRun())
            {
                using (var run = new PhoneRun(prefs: p => p.PutString("username", "ann").PutString("password", "annpass")))
                {
                    PhoneRun.Until(() => server.Has("push: "));
                    // The registration id is the last word of the registered log line, and the
                    // server line must carry that id together with the saved user name.
                    var id = run.Lines.First(l => l.StartsWith("log: V/PushSharp-GCM: GCM Registered: ")).Split(' ').Last();
                    Assert.True(server.Has("push: pushUri=" + id + " deviceId=android_id userName=ann pushAddrType=2"));
                }
                using (var run = new PhoneRun())
                {
                    PhoneRun.Until(() => run.Has("GCM Registered: "));
                    run.Do("wait 500");
                    // Without saved credentials nothing more reaches the server, so the count
                    // stays at the one line from the first run.
                    Assert.Equal(1, server.Lines.Count(l => l.StartsWith("push: ")));
                }
            }
        }

        [Fact]
        public void InviteMessageBroadcastsWhileRunningAndNotifiesOnceFinished()
        {
            // No server is started, so these checks stay within the phone.
            using (var run = new PhoneRun())
            {
                run.Do(GCM + "RECEIVE type=invite inviter=bob", GCM + "RECEIVE type=other", "wait 300");
                Assert.Equal(2, run.Lines.Count(l => l == "broadcast: PushService.RECEIVE"));
                Assert.False(run.Has("notification:"));
                // After back, a message that isn't an invite gives no notification, and later
                // messages are not rebroadcast, since the count stays at two.
                run.Do("key back", "wait 300", GCM + "RECEIVE type=other inviter=bob", "wait 300");
                Assert.False(run.Has("notification:"));
                run.Do(GCM + "RECEIVE type=invite inviter=bob", "wait 300");
                Assert.True(run.Has("notification: bob wants to play with you (WordCliq Notification: bob wants to play with you) sound content://settings/system/notification_sound"));
                Assert.Equal(2, run.Lines.Count(l => l == "broadcast: PushService.RECEIVE"));
            }
        }

        [Fact]
        public void UnregisteredRegistersAgainAndErrorsAreLogged()
        {
            using (var run = new PhoneRun())
            {
                PhoneRun.Until(() => run.Has("GCM Registered: "));
                // The unregistration comes first so that a second registration follows; then come
                // one recoverable error and one fatal error.
                run.Do(GCM + "REGISTRATION unregistered=old", "wait 300",
                       GCM + "REGISTRATION error=SERVICE_NOT_AVAILABLE", GCM + "REGISTRATION error=ACCOUNT_MISSING", "wait 300");
                Assert.True(run.Has("log: V/PushSharp-GCM: GCM Unregistered: old"));
                Assert.Equal(2, run.Lines.Count(l => l.StartsWith("log: V/PushSharp-GCM: GCM Registered: ")));
                Assert.True(run.Has("log: W/PushSharp-GCM: Recoverable Error: SERVICE_NOT_AVAILABLE"));
                Assert.True(run.Has("log: E/PushSharp-GCM: GCM Error: ACCOUNT_MISSING"));
            }
        }
    }
}
