// Stand-in for PushSharp's Android client and GCM: Register answers, as GCM would, with a registration
// broadcast carrying a new registration id; the receiver hands GCM's intents to its service.
using System;
using Android.App;
using Android.Content;
using PhoneHost;

namespace PushSharp.Client
{
    public static class Constants
    {
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
        public const string EXTRA_REGISTRATION_ID = "registration_id";
        public const string EXTRA_UNREGISTERED = "unregistered";
        public const string EXTRA_ERROR = "error";
        public const string ERROR_SERVICE_NOT_AVAILABLE = "SERVICE_NOT_AVAILABLE";
    }

    public static class PushClient
    {
        /// <summary>
        /// Sender ids are ignored, and the registration broadcast goes out at once with a made-up
        /// id. Real GCM registration sends the sender ids to Google's servers, and the id arrives
        /// later.
        /// </summary>
        public static void Register(Context context, params string[] senderIds)
        {
            var answer = new Intent(Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK);
            answer.PutExtra(Constants.EXTRA_REGISTRATION_ID, "APA91b-" + Guid.NewGuid().ToString("N"));
            context.SendBroadcast(answer);
        }
    }

    public abstract class PushHandlerServiceBase : Service
    {
        protected PushHandlerServiceBase(params string[] senderIds) { }
        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnError(Context context, string errorId);
        protected virtual bool OnRecoverableError(Context context, string errorId) { return true; }

        /// <summary>Calls the handler that GCM's intent asks for.</summary>
        internal void handle(Context context, Intent intent)
        {
            if (intent.Action != Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK) { OnMessage(context, intent); return; }
            string error = intent.GetStringExtra(Constants.EXTRA_ERROR), unregistered = intent.GetStringExtra(Constants.EXTRA_UNREGISTERED);
            if (error == Constants.ERROR_SERVICE_NOT_AVAILABLE) OnRecoverableError(context, error);
            else if (error != null) OnError(context, error);
            else if (unregistered != null) OnUnRegistered(context, unregistered);
            else OnRegistered(context, intent.GetStringExtra(Constants.EXTRA_REGISTRATION_ID));
        }
    }

    public class PushHandlerBroadcastReceiverBase<TService> : BroadcastReceiver where TService : PushHandlerServiceBase, new()
    {
        static TService serviceM;
        public override void OnReceive(Context context, Intent intent)
        {
            if (serviceM == null) serviceM = new TService();
            // One shared instance is called directly, and no Android service is started.
            // PushSharp's receiver starts the service through Android under a wake lock.
            serviceM.handle(context, intent);
        }
    }
}
