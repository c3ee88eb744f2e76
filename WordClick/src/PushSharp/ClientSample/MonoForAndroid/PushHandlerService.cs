/*
 * Reacts to GCM events for the app. On registration it reads the saved username and password and,
 * if both are present, posts the registration ID as JSON to the server from a thread-pool thread.
 * Unregistration triggers an immediate re-registration with the same sender IDs. An incoming
 * message becomes a local broadcast when an app task is running, and otherwise an invite
 * notification when its type is invite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Util;
using Android.OS;
using Android.Preferences;

using PushSharp.Client;
using WordClick.Shared;
using WordClick.Model;
using WordClickAndroid;

namespace PushSharp.ClientSample.MonoForAndroid
{
    [Service] //Must use the service tag
    public class PushHandlerService : PushHandlerServiceBase
    {
        public PushHandlerService()
            : base(PushHandlerBroadcastReceiver.SENDER_IDS)
        {
        }

        /// <summary>
        /// Returns a fixed string, which OnRegistered sends as the deviceId.
        /// </summary>
        public static string s_getDeviceId() {
            return "android_id";
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            Log.Verbose(PushHandlerBroadcastReceiver.TAG, "GCM Registered: " + registrationId);
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            var usrname = prefs.GetString("username", "");
            var pwd = prefs.GetString("password", "");
            // Only users with both a stored username and a stored password get their registration
            // ID uploaded; empty strings are the defaults when the keys are missing.
            if (usrname.Length > 0 && pwd.Length > 0)
            {
                // Serialization and upload run on a thread-pool thread, so this callback returns
                // without waiting for the network.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    // Any exception from building or sending the request is caught and dropped, so
                    // nothing reaches the thread pool and no retry follows.
                    try
                    {
                        var myWebClient = new WcWebClient();
                        var sb = new System.Text.StringBuilder();
                        using (var writer = new System.IO.StringWriter(sb))
                        {
                            var jsonSerializer = new Newtonsoft.Json.JsonSerializer();
                            jsonSerializer.Serialize(writer,
                                        new PushItemVd
                                        {
                                            deviceId = s_getDeviceId(),
                                            pushAddrType = DeviceSettings.PushAddrType.Android,
                                            pushUri = registrationId,
                                            userName = usrname,
                                        });
                        }
                        System.Uri uri = new Uri("http://wordgame.example/Push/SavePushUri");
                        // Sends the serialized PushItemVd as the request body.
                        myWebClient.UploadString(uri, sb.ToString());
                    }
                    catch { 
                    }
                });
            }
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            Log.Verbose(PushHandlerBroadcastReceiver.TAG, "GCM Unregistered: " + registrationId);
            // Registers again straight away with the same sender IDs.
            PushClient.Register(this, PushHandlerBroadcastReceiver.SENDER_IDS);
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            Log.Info(PushHandlerBroadcastReceiver.TAG, "GCM Message Received!");

            string type = "";
            string inviter = "";
            if (intent != null && intent.Extras != null)
            {
                // A missing key yields null through ?.ToString(), not the empty default set above.
                type = intent.Extras.Get("type")?.ToString();
                inviter = intent.Extras.Get("inviter")?.ToString();
            }

            // While isRunning finds a matching task, only the PushService.RECEIVE broadcast is
            // sent and no notification is shown, whatever the message type.
            if (isRunning(context))
            {
                Intent broadcast = new Intent("PushService.RECEIVE");
                SendBroadcast(broadcast);
                return;
            }

            // A null or any other type falls through, and nothing is shown.
            if (type == "invite")
            {
                WcBaseActivity.s_giveInviteNotification(context, inviter);
            }
        }

        void createNotification(string title, string desc)
        {
        }

        public bool isRunning(Context ctx)
        {
            // Asks for as many tasks as the system will return, so every listed task gets checked.
            IList<Android.App.ActivityManager.RunningTaskInfo> tasks = ((Android.App.ActivityManager)ctx.GetSystemService(Context.ActivityService)).GetRunningTasks(Int32.MaxValue);
            bool bRunning = false;
            foreach (Android.App.ActivityManager.RunningTaskInfo taskInfo in tasks)
            {
                // This is a case-insensitive substring match on the base activity's package name.
                // One hit is enough, but the loop still visits every task.
                if (taskInfo.BaseActivity.PackageName.ToLower().Contains("wordcliq"))
                    bRunning = true;
            }
            return bRunning;
        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            Log.Warn(PushHandlerBroadcastReceiver.TAG, "Recoverable Error: " + errorId);
            
            // After logging, the base implementation decides whether to retry.
            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnError(Context context, string errorId)
        {
            Log.Error(PushHandlerBroadcastReceiver.TAG, "GCM Error: " + errorId);
        }

        public delegate void NotificationReceived();
        public event NotificationReceived notificationReceived;
    }
}
