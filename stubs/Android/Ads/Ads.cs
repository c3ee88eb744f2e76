// Stand-in for the ad SDK (com.google.ads) and the Java side of its AdMob mediation adapter: a banner is
// a view of the banner's size that loads nothing from any network; requests call the listener back as
// the SDK would.
using System;
using Android.App;
using Android.Runtime;
using PhoneHost;

namespace Com.Google.Ads
{
    public class AdSize : Java.Lang.Object
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public AdSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public override string ToString() { return Width + "x" + Height; }
    }

    public class AdRequest : Java.Lang.Object
    {
        public sealed class ErrorCode : Java.Lang.Object { }
    }

    public class AdView : Android.Views.View
    {
        readonly AdSize sizeM;
        public AdView(Activity activity, AdSize adSize, string adUnitId) : base(activity) { sizeM = adSize; }
        public AdSize AdSize { get { return sizeM; } }
        public void LoadAd(AdRequest request) { Host.Report("ad: banner " + sizeM + " loaded"); }
        internal override int measureWidth(int parentWidth) { return sizeM.Width; }
        internal override int measureHeight(int parentHeight) { return sizeM.Height; }
        internal override SkiaSharp.SKColor? boxFill() { return new SkiaSharp.SKColor(0xC0, 0xC0, 0xC0); }
        internal override string boxText() { return "Ad " + sizeM; }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Activity activity, string adUnitId) { }
    }
}

namespace Com.Google.Ads.Mediation
{
    public interface IMediationAdapter : IJavaObject, IDisposable
    {
        Java.Lang.Class AdditionalParametersType { get; }
        Java.Lang.Class ServerParametersType { get; }
        void Destroy();
    }

    public class MediationAdRequest : Java.Lang.Object { }
}

namespace Com.Google.Ads.Mediation.Admob
{
    public class AdMobAdapterServerParameters : Java.Lang.Object { }

    public class AdMobAdapterExtras : Java.Lang.Object { }

    /// <summary>The Java side of com/google/ads/mediation/admob/AdMobAdapter that the binding's JNI calls reach.</summary>
    class AdMobAdapterJavaSide
    {
        AdView bannerM;
        object interstitialListenerM;

        public Java.Lang.Class getAdditionalParametersType() { return new Java.Lang.Class("com.google.ads.mediation.admob.AdMobAdapterExtras"); }
        public Java.Lang.Class getServerParametersType() { return new Java.Lang.Class("com.google.ads.mediation.admob.AdMobAdapterServerParameters"); }
        public AdView getBannerView() { return bannerM; }
        public AdView a(Activity activity, AdSize size, string adUnitId) { return new AdView(activity, size, adUnitId); }
        public InterstitialAd a(Activity activity, string adUnitId) { return new InterstitialAd(activity, adUnitId); }

        /// <summary>
        /// Always calls onReceivedAd at once and never onFailedToReceiveAd. The server parameters,
        /// request and extras are ignored, whereas the real adapter loads over the network and
        /// reports failures.
        /// </summary>
        public void requestBannerAd(object listener, Activity activity, AdMobAdapterServerParameters serverParameters, AdSize size, MediationAdRequest request, AdMobAdapterExtras extras)
        {
            bannerM = a(activity, size, null);
            bannerM.LoadAd(new AdRequest());
            JNIEnv.callJava(listener, "onReceivedAd", this);
        }

        public void requestInterstitialAd(object listener, Activity activity, AdMobAdapterServerParameters serverParameters, MediationAdRequest request, AdMobAdapterExtras extras)
        {
            a(activity, null);
            interstitialListenerM = listener;
            JNIEnv.callJava(listener, "onReceivedAd", this);
        }

        /// <summary>
        /// Presents and dismisses in one step with no screen shown. On a device, onDismissScreen
        /// comes only once the user closes the interstitial.
        /// </summary>
        public void showInterstitial()
        {
            JNIEnv.callJava(interstitialListenerM, "onPresentScreen", this);
            JNIEnv.callJava(interstitialListenerM, "onDismissScreen", this);
        }

        public void destroy() { bannerM = null; interstitialListenerM = null; }
    }
}
