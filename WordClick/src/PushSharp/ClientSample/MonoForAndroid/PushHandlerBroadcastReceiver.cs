/*
 * Declares the receiver that Android routes GCM message, registration-callback and retry intents
 * to, guarded by the GCM intents permission; the base class does the handling and hands the work
 * to PushHandlerService.
 */
using Android.App;
using Android.Content;
using Android.Util;

using PushSharp.Client;

namespace PushSharp.ClientSample.MonoForAndroid
{
    [BroadcastReceiver(Permission=Constants.PERMISSION_GCM_INTENTS)]
    [IntentFilter(new string[]{ Constants.INTENT_FROM_GCM_MESSAGE }, Categories = new string[]{ "@PACKAGE_NAME@" })]
    [IntentFilter(new string[]{ Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK }, Categories = new string[]{ "@PACKAGE_NAME@" })]
    [IntentFilter(new string[]{ Constants.INTENT_FROM_GCM_LIBRARY_RETRY }, Categories = new string[]{ "@PACKAGE_NAME@" })]
    public class PushHandlerBroadcastReceiver : PushHandlerBroadcastReceiverBase<PushHandlerService>
    {
        public const string TAG = "PushSharp-GCM";
        // Passed to the service's base constructor and reused when the service registers again
        // after an unregistration.
        public static string[] SENDER_IDS = new [] { "YOUR_GCM_SENDER_ID" };
    }
}
