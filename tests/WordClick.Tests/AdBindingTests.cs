/*
 * Runs the ad example program through the AdMob adapter binding and compares everything it writes
 * with a fixed transcript. It also checks that a subclass's ShowInterstitial override is reached
 * exactly once during the run. A last test checks that a banner request given extras objects in
 * every parameter slot throws InvalidCastException.
 */
using System;
using System.IO;
using Android.App;
using Com.Google.Ads;
using Com.Google.Ads.Mediation;
using Com.Google.Ads.Mediation.Admob;
using Xunit;

namespace WordClick.Tests
{
    public class AdBindingTests
    {
        class CountingAdapter : AdMobAdapter
        {
            public int Shown;
            public override void ShowInterstitial() { Shown++; base.ShowInterstitial(); }
        }

        static string RunExample(AdMobAdapter adapter)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The host's reports go to the same writer as the console, so both kinds of line land
            // in one string in the order they occur.
            PhoneHost.Host.Report = output.WriteLine;
            try { AdExample.Program.Run(adapter); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        const string Expected = "ad: banner 320x50 loaded\nbanner: received, view AdView 320x50\nbanner view: 320x50\n" +
            "interstitial: received\ninterstitial: presented\ninterstitial: dismissed\n" +
            "server parameters: class com.google.ads.mediation.admob.AdMobAdapterServerParameters\n" +
            "additional parameters: class com.google.ads.mediation.admob.AdMobAdapterExtras\ndestroyed\n";

        [Fact]
        public void ExampleRequestsBannerAndInterstitialThroughJni()
        {
            // Line endings are normalised because WriteLine emits \r\n on Windows and the expected
            // transcript uses \n.
            Assert.Equal(Expected, RunExample(new AdMobAdapter()).Replace("\r\n", "\n"));
        }

        [Fact]
        public void SubclassReachesJavaSideThroughNonvirtualCalls()
        {
            var adapter = new CountingAdapter();
            Assert.Equal(Expected, RunExample(adapter).Replace("\r\n", "\n"));
            Assert.Equal(1, adapter.Shown);
        }

        [Fact]
        public void WrongServerParametersFailInJavaCast()
        {
            IMediationBannerAdapter adapter = new AdMobAdapter();
            // JavaCast throws InvalidCastException when the Java object behind a value is not of
            // the requested type. That is the failure this call is expected to hit.
            Assert.Throws<InvalidCastException>(() => adapter.RequestBannerAd(null, new Activity(), new AdMobAdapterExtras(), AdSize.Banner, new MediationAdRequest(), new AdMobAdapterExtras()));
        }
    }
}
