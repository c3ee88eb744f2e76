using System;

namespace Com.Google.Ads.Mediation.Customevent {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventBanner']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/customevent/CustomEventBanner", "", "Com.Google.Ads.Mediation.Customevent.ICustomEventBannerInvoker")]
	public interface ICustomEventBanner : global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventBanner']/method[@name='requestBannerAd' and count(parameter)=6 and parameter[1][@type='com.google.ads.mediation.customevent.CustomEventBannerListener'] and parameter[2][@type='android.app.Activity'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='com.google.ads.AdSize'] and parameter[6][@type='com.google.ads.mediation.MediationAdRequest']]"
		[global::Android.Runtime.Register ("requestBannerAd", "(Lcom/google/ads/mediation/customevent/CustomEventBannerListener;Landroid/app/Activity;Ljava/lang/String;Ljava/lang/String;Lcom/google/ads/AdSize;Lcom/google/ads/mediation/MediationAdRequest;)V", "GetRequestBannerAd_Lcom_google_ads_mediation_customevent_CustomEventBannerListener_Landroid_app_Activity_Ljava_lang_String_Ljava_lang_String_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Handler:Com.Google.Ads.Mediation.Customevent.ICustomEventBannerInvoker, AdMob")]
		void RequestBannerAd (global::Com.Google.Ads.Mediation.Customevent.ICustomEventBannerListener p0, global::Android.App.Activity p1, string p2, string p3, global::Com.Google.Ads.AdSize p4, global::Com.Google.Ads.Mediation.MediationAdRequest p5);
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventBannerListener']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/customevent/CustomEventBannerListener", "", "Com.Google.Ads.Mediation.Customevent.ICustomEventBannerListenerInvoker")]
	public interface ICustomEventBannerListener : global::Com.Google.Ads.Mediation.Customevent.ICustomEventListener, global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventBannerListener']/method[@name='onClick' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onClick", "()V", "GetOnClickHandler:Com.Google.Ads.Mediation.Customevent.ICustomEventBannerListenerInvoker, AdMob")]
		void OnClick ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventBannerListener']/method[@name='onReceivedAd' and count(parameter)=1 and parameter[1][@type='android.view.View']]"
		[global::Android.Runtime.Register ("onReceivedAd", "(Landroid/view/View;)V", "GetOnReceivedAd_Landroid_view_View_Handler:Com.Google.Ads.Mediation.Customevent.ICustomEventBannerListenerInvoker, AdMob")]
		void OnReceivedAd (global::Android.Views.View p0);
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventInterstitial']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/customevent/CustomEventInterstitial", "", "Com.Google.Ads.Mediation.Customevent.ICustomEventInterstitialInvoker")]
	public interface ICustomEventInterstitial : global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventInterstitial']/method[@name='requestInterstitialAd' and count(parameter)=5 and parameter[1][@type='com.google.ads.mediation.customevent.CustomEventInterstitialListener'] and parameter[2][@type='android.app.Activity'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='com.google.ads.mediation.MediationAdRequest']]"
		[global::Android.Runtime.Register ("requestInterstitialAd", "(Lcom/google/ads/mediation/customevent/CustomEventInterstitialListener;Landroid/app/Activity;Ljava/lang/String;Ljava/lang/String;Lcom/google/ads/mediation/MediationAdRequest;)V", "GetRequestInterstitialAd_Lcom_google_ads_mediation_customevent_CustomEventInterstitialListener_Landroid_app_Activity_Ljava_lang_String_Ljava_lang_String_Lcom_google_ads_mediation_MediationAdRequest_Handler:Com.Google.Ads.Mediation.Customevent.ICustomEventInterstitialInvoker, AdMob")]
		void RequestInterstitialAd (global::Com.Google.Ads.Mediation.Customevent.ICustomEventInterstitialListener p0, global::Android.App.Activity p1, string p2, string p3, global::Com.Google.Ads.Mediation.MediationAdRequest p4);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventInterstitial']/method[@name='showInterstitial' and count(parameter)=0]"
		[global::Android.Runtime.Register ("showInterstitial", "()V", "GetShowInterstitialHandler:Com.Google.Ads.Mediation.Customevent.ICustomEventInterstitialInvoker, AdMob")]
		void ShowInterstitial ();
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventInterstitialListener']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/customevent/CustomEventInterstitialListener", "", "Com.Google.Ads.Mediation.Customevent.ICustomEventInterstitialListenerInvoker")]
	public interface ICustomEventInterstitialListener : global::Com.Google.Ads.Mediation.Customevent.ICustomEventListener, global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventInterstitialListener']/method[@name='onReceivedAd' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onReceivedAd", "()V", "GetOnReceivedAdHandler:Com.Google.Ads.Mediation.Customevent.ICustomEventInterstitialListenerInvoker, AdMob")]
		void OnReceivedAd ();
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventListener']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/customevent/CustomEventListener", "", "Com.Google.Ads.Mediation.Customevent.ICustomEventListenerInvoker")]
	public interface ICustomEventListener : global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventListener']/method[@name='onDismissScreen' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onDismissScreen", "()V", "GetOnDismissScreenHandler:Com.Google.Ads.Mediation.Customevent.ICustomEventListenerInvoker, AdMob")]
		void OnDismissScreen ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventListener']/method[@name='onFailedToReceiveAd' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onFailedToReceiveAd", "()V", "GetOnFailedToReceiveAdHandler:Com.Google.Ads.Mediation.Customevent.ICustomEventListenerInvoker, AdMob")]
		void OnFailedToReceiveAd ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventListener']/method[@name='onLeaveApplication' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onLeaveApplication", "()V", "GetOnLeaveApplicationHandler:Com.Google.Ads.Mediation.Customevent.ICustomEventListenerInvoker, AdMob")]
		void OnLeaveApplication ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation.customevent']/interface[@name='CustomEventListener']/method[@name='onPresentScreen' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onPresentScreen", "()V", "GetOnPresentScreenHandler:Com.Google.Ads.Mediation.Customevent.ICustomEventListenerInvoker, AdMob")]
		void OnPresentScreen ();
	}

}
