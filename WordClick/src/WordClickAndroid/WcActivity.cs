/*
 * Declares the launcher activity, labelled "WordCliq". It handles screen-size and orientation
 * changes itself instead of being recreated, and all of its behaviour comes from WcBaseActivity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Webkit;
using PushSharp.Client;

using WordClick.Model;

namespace WordClickAndroid
{
    [Activity(Label = "WordCliq",
            MainLauncher = true,
            Icon = "@drawable/icon",
            ConfigurationChanges= Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
            ScreenOrientation = ScreenOrientation.Unspecified)]
    public class WcActivity : WcBaseActivity
    {
        public WcActivity()
            : base()
        {
        }
    }
}
