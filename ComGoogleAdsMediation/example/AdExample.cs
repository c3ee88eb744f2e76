// Example: the host's part for the ad binding, as the mediation SDK does it: an AdMobAdapter asked for a
// banner and an interstitial, with listeners that hear the answers; then the same through a subclass.
using System;
using Android.App;
using Com.Google.Ads;
using Com.Google.Ads.Mediation;
using Com.Google.Ads.Mediation.Admob;

namespace AdExample
{
    /// <summary>
    /// Prints one line for each banner callback, so the output shows which events the adapter
    /// reports and in what order.
    /// </summary>
    class BannerListener : Java.Lang.Object, IMediationBannerListener
    {
        public void OnClick(IMediationBannerAdapter p0) { Console.WriteLine("banner: clicked"); }
        public void OnDismissScreen(IMediationBannerAdapter p0) { Console.WriteLine("banner: dismissed"); }
        public void OnFailedToReceiveAd(IMediationBannerAdapter p0, AdRequest.ErrorCode p1) { Console.WriteLine("banner: failed"); }
        public void OnLeaveApplication(IMediationBannerAdapter p0) { Console.WriteLine("banner: left the application"); }
        public void OnPresentScreen(IMediationBannerAdapter p0) { Console.WriteLine("banner: presented"); }
        /// <summary>
        /// The cast assumes the adapter's banner view is an AdView. Any other view type throws
        /// InvalidCastException here, before the size is printed.
        /// </summary>
        public void OnReceivedAd(IMediationBannerAdapter p0) { Console.WriteLine("banner: received, view " + p0.BannerView.GetType().Name + " " + ((AdView)p0.BannerView).AdSize); }
    }

    /// <summary>
    /// Prints one line for each interstitial callback. Run's output therefore shows what the
    /// adapter reports after the request and after ShowInterstitial.
    /// </summary>
    class InterstitialListener : Java.Lang.Object, IMediationInterstitialListener
    {
        public void OnDismissScreen(IMediationInterstitialAdapter p0) { Console.WriteLine("interstitial: dismissed"); }
        public void OnFailedToReceiveAd(IMediationInterstitialAdapter p0, AdRequest.ErrorCode p1) { Console.WriteLine("interstitial: failed"); }
        public void OnLeaveApplication(IMediationInterstitialAdapter p0) { Console.WriteLine("interstitial: left the application"); }
        public void OnPresentScreen(IMediationInterstitialAdapter p0) { Console.WriteLine("interstitial: presented"); }
        public void OnReceivedAd(IMediationInterstitialAdapter p0) { Console.WriteLine("interstitial: received"); }
    }

    /// <summary>A C# subclass: its calls reach the Java class's methods through the nonvirtual path.</summary>
    class LoggingAdapter : AdMobAdapter
    {
        /// <summary>
        /// Logs first, then passes all six arguments unchanged to AdMobAdapter's own
        /// implementation. Without the base call, this request would build no banner and the
        /// listener would hear nothing.
        /// </summary>
        public override void RequestBannerAd(IMediationBannerListener p0, Activity p1, AdMobAdapterServerParameters p2, AdSize p3, MediationAdRequest p4, AdMobAdapterExtras p5)
        {
            Console.WriteLine("subclass: banner requested");
            base.RequestBannerAd(p0, p1, p2, p3, p4, p5);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Drives one adapter through a fixed sequence: the banner request, a read of its banner
        /// view, the interstitial request and show, the two parameter-type properties, and Destroy
        /// last. Nothing after Destroy touches the adapter.
        /// </summary>
        public static void Run(AdMobAdapter adapter)
        {
            var activity = new Activity();
            // The requests go through interface references. Interface dispatch still reaches a
            // subclass override such as LoggingAdapter.RequestBannerAd.
            IMediationBannerAdapter banner = adapter;
            banner.RequestBannerAd(new BannerListener(), activity, new AdMobAdapterServerParameters(), AdSize.Banner, new MediationAdRequest(), new AdMobAdapterExtras());
            // Reads BannerView only after the request has returned. If no banner exists yet,
            // BannerView is null and reading AdSize throws.
            Console.WriteLine("banner view: " + ((AdView)adapter.BannerView).AdSize);
            IMediationInterstitialAdapter interstitial = adapter;
            interstitial.RequestInterstitialAd(new InterstitialListener(), activity, new AdMobAdapterServerParameters(), new MediationAdRequest(), new AdMobAdapterExtras());
            // Must follow RequestInterstitialAd, which supplies the listener that hears the show's
            // events.
            interstitial.ShowInterstitial();
            Console.WriteLine("server parameters: " + adapter.ServerParametersType);
            Console.WriteLine("additional parameters: " + adapter.AdditionalParametersType);
            adapter.Destroy();
            Console.WriteLine("destroyed");
        }

        public static void Main()
        {
            // Runs the same sequence twice. The second run differs only by the subclass's line
            // before the banner request, because that is its only override.
            Run(new AdMobAdapter());
            Run(new LoggingAdapter());
        }
    }
}
