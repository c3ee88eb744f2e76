/*
 * Declares C# bindings for four Java interfaces in the ad mediation package: a banner adapter, an
 * interstitial adapter, and one listener for each. Each Register attribute pairs a Java type or
 * method with its JNI signature and with a handler on an Invoker type in the AdMob assembly, which
 * links Java calls to managed code. The intended flow is that a caller hands a listener to
 * RequestBannerAd or RequestInterstitialAd, and the adapter then reports each outcome by calling
 * that listener with itself as the first argument. Java generics are erased in these bindings.
 * JavaTypeParameters keeps the ADDITIONAL_PARAMETERS and SERVER_PARAMETERS bounds, while the
 * server-parameter and extras arguments are typed as Java.Lang.Object. Their JNI signatures use
 * the erased bounds, MediationServerParameters and NetworkExtras, so objects passed there must be
 * instances of those Java types.
 */
using System;

namespace Com.Google.Ads.Mediation {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerAdapter']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/MediationBannerAdapter", "", "Com.Google.Ads.Mediation.IMediationBannerAdapterInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"ADDITIONAL_PARAMETERS extends com.google.ads.mediation.NetworkExtras","SERVER_PARAMETERS extends com.google.ads.mediation.MediationServerParameters"})]
	public interface IMediationBannerAdapter : IMediationAdapter, global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerAdapter']/method[@name='getBannerView' and count(parameter)=0]"
		global::Android.Views.View BannerView {
			// Binds the getter to the Java method getBannerView. Its JNI signature,
			// ()Landroid/view/View;, means it takes no arguments and returns an android.view.View.
			// The third string names the connector method GetGetBannerViewHandler on the Invoker
			// type, so Java code can reach a managed implementation of this getter. All three
			// strings must match the Java method and the Invoker exactly. Renaming the C# property
			// leaves the Java binding unchanged, but editing these strings breaks the lookup.
			[global::Android.Runtime.Register ("getBannerView", "()Landroid/view/View;", "GetGetBannerViewHandler:Com.Google.Ads.Mediation.IMediationBannerAdapterInvoker, AdMob")]
			get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerAdapter']/method[@name='requestBannerAd' and count(parameter)=6 and parameter[1][@type='com.google.ads.mediation.MediationBannerListener'] and parameter[2][@type='android.app.Activity'] and parameter[3][@type='com.google.ads.mediation.MediationServerParameters'] and parameter[4][@type='com.google.ads.AdSize'] and parameter[5][@type='com.google.ads.mediation.MediationAdRequest'] and parameter[6][@type='ADDITIONAL_PARAMETERS']]"
		[global::Android.Runtime.Register ("requestBannerAd", "(Lcom/google/ads/mediation/MediationBannerListener;Landroid/app/Activity;Lcom/google/ads/mediation/MediationServerParameters;Lcom/google/ads/AdSize;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/NetworkExtras;)V", "GetRequestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_MediationServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_NetworkExtras_Handler:Com.Google.Ads.Mediation.IMediationBannerAdapterInvoker, AdMob")]
		void RequestBannerAd (global::Com.Google.Ads.Mediation.IMediationBannerListener p0, global::Android.App.Activity p1, global::Java.Lang.Object p2, global::Com.Google.Ads.AdSize p3, global::Com.Google.Ads.Mediation.MediationAdRequest p4, global::Java.Lang.Object p5);
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerListener']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/MediationBannerListener", "", "Com.Google.Ads.Mediation.IMediationBannerListenerInvoker")]
	public interface IMediationBannerListener : global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerListener']/method[@name='onClick' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationBannerAdapter']]"
		[global::Android.Runtime.Register ("onClick", "(Lcom/google/ads/mediation/MediationBannerAdapter;)V", "GetOnClick_Lcom_google_ads_mediation_MediationBannerAdapter_Handler:Com.Google.Ads.Mediation.IMediationBannerListenerInvoker, AdMob")]
		void OnClick (global::Com.Google.Ads.Mediation.IMediationBannerAdapter p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerListener']/method[@name='onDismissScreen' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationBannerAdapter']]"
		[global::Android.Runtime.Register ("onDismissScreen", "(Lcom/google/ads/mediation/MediationBannerAdapter;)V", "GetOnDismissScreen_Lcom_google_ads_mediation_MediationBannerAdapter_Handler:Com.Google.Ads.Mediation.IMediationBannerListenerInvoker, AdMob")]
		void OnDismissScreen (global::Com.Google.Ads.Mediation.IMediationBannerAdapter p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerListener']/method[@name='onFailedToReceiveAd' and count(parameter)=2 and parameter[1][@type='com.google.ads.mediation.MediationBannerAdapter'] and parameter[2][@type='com.google.ads.AdRequest.ErrorCode']]"
		[global::Android.Runtime.Register ("onFailedToReceiveAd", "(Lcom/google/ads/mediation/MediationBannerAdapter;Lcom/google/ads/AdRequest$ErrorCode;)V", "GetOnFailedToReceiveAd_Lcom_google_ads_mediation_MediationBannerAdapter_Lcom_google_ads_AdRequest_ErrorCode_Handler:Com.Google.Ads.Mediation.IMediationBannerListenerInvoker, AdMob")]
		void OnFailedToReceiveAd (global::Com.Google.Ads.Mediation.IMediationBannerAdapter p0, global::Com.Google.Ads.AdRequest.ErrorCode p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerListener']/method[@name='onLeaveApplication' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationBannerAdapter']]"
		[global::Android.Runtime.Register ("onLeaveApplication", "(Lcom/google/ads/mediation/MediationBannerAdapter;)V", "GetOnLeaveApplication_Lcom_google_ads_mediation_MediationBannerAdapter_Handler:Com.Google.Ads.Mediation.IMediationBannerListenerInvoker, AdMob")]
		void OnLeaveApplication (global::Com.Google.Ads.Mediation.IMediationBannerAdapter p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerListener']/method[@name='onPresentScreen' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationBannerAdapter']]"
		[global::Android.Runtime.Register ("onPresentScreen", "(Lcom/google/ads/mediation/MediationBannerAdapter;)V", "GetOnPresentScreen_Lcom_google_ads_mediation_MediationBannerAdapter_Handler:Com.Google.Ads.Mediation.IMediationBannerListenerInvoker, AdMob")]
		void OnPresentScreen (global::Com.Google.Ads.Mediation.IMediationBannerAdapter p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationBannerListener']/method[@name='onReceivedAd' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationBannerAdapter']]"
		[global::Android.Runtime.Register ("onReceivedAd", "(Lcom/google/ads/mediation/MediationBannerAdapter;)V", "GetOnReceivedAd_Lcom_google_ads_mediation_MediationBannerAdapter_Handler:Com.Google.Ads.Mediation.IMediationBannerListenerInvoker, AdMob")]
		void OnReceivedAd (global::Com.Google.Ads.Mediation.IMediationBannerAdapter p0);
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialAdapter']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/MediationInterstitialAdapter", "", "Com.Google.Ads.Mediation.IMediationInterstitialAdapterInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"ADDITIONAL_PARAMETERS extends com.google.ads.mediation.NetworkExtras","SERVER_PARAMETERS extends com.google.ads.mediation.MediationServerParameters"})]
	public interface IMediationInterstitialAdapter : IMediationAdapter, global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialAdapter']/method[@name='requestInterstitialAd' and count(parameter)=5 and parameter[1][@type='com.google.ads.mediation.MediationInterstitialListener'] and parameter[2][@type='android.app.Activity'] and parameter[3][@type='com.google.ads.mediation.MediationServerParameters'] and parameter[4][@type='com.google.ads.mediation.MediationAdRequest'] and parameter[5][@type='ADDITIONAL_PARAMETERS']]"
		[global::Android.Runtime.Register ("requestInterstitialAd", "(Lcom/google/ads/mediation/MediationInterstitialListener;Landroid/app/Activity;Lcom/google/ads/mediation/MediationServerParameters;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/NetworkExtras;)V", "GetRequestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_MediationServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_NetworkExtras_Handler:Com.Google.Ads.Mediation.IMediationInterstitialAdapterInvoker, AdMob")]
		void RequestInterstitialAd (global::Com.Google.Ads.Mediation.IMediationInterstitialListener p0, global::Android.App.Activity p1, global::Java.Lang.Object p2, global::Com.Google.Ads.Mediation.MediationAdRequest p3, global::Java.Lang.Object p4);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialAdapter']/method[@name='showInterstitial' and count(parameter)=0]"
		[global::Android.Runtime.Register ("showInterstitial", "()V", "GetShowInterstitialHandler:Com.Google.Ads.Mediation.IMediationInterstitialAdapterInvoker, AdMob")]
		void ShowInterstitial ();
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialListener']"
	[global::Android.Runtime.Register ("com/google/ads/mediation/MediationInterstitialListener", "", "Com.Google.Ads.Mediation.IMediationInterstitialListenerInvoker")]
	public interface IMediationInterstitialListener : global::Android.Runtime.IJavaObject, IDisposable
		
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialListener']/method[@name='onDismissScreen' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationInterstitialAdapter']]"
		[global::Android.Runtime.Register ("onDismissScreen", "(Lcom/google/ads/mediation/MediationInterstitialAdapter;)V", "GetOnDismissScreen_Lcom_google_ads_mediation_MediationInterstitialAdapter_Handler:Com.Google.Ads.Mediation.IMediationInterstitialListenerInvoker, AdMob")]
		void OnDismissScreen (global::Com.Google.Ads.Mediation.IMediationInterstitialAdapter p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialListener']/method[@name='onFailedToReceiveAd' and count(parameter)=2 and parameter[1][@type='com.google.ads.mediation.MediationInterstitialAdapter'] and parameter[2][@type='com.google.ads.AdRequest.ErrorCode']]"
		[global::Android.Runtime.Register ("onFailedToReceiveAd", "(Lcom/google/ads/mediation/MediationInterstitialAdapter;Lcom/google/ads/AdRequest$ErrorCode;)V", "GetOnFailedToReceiveAd_Lcom_google_ads_mediation_MediationInterstitialAdapter_Lcom_google_ads_AdRequest_ErrorCode_Handler:Com.Google.Ads.Mediation.IMediationInterstitialListenerInvoker, AdMob")]
		void OnFailedToReceiveAd (global::Com.Google.Ads.Mediation.IMediationInterstitialAdapter p0, global::Com.Google.Ads.AdRequest.ErrorCode p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialListener']/method[@name='onLeaveApplication' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationInterstitialAdapter']]"
		[global::Android.Runtime.Register ("onLeaveApplication", "(Lcom/google/ads/mediation/MediationInterstitialAdapter;)V", "GetOnLeaveApplication_Lcom_google_ads_mediation_MediationInterstitialAdapter_Handler:Com.Google.Ads.Mediation.IMediationInterstitialListenerInvoker, AdMob")]
		void OnLeaveApplication (global::Com.Google.Ads.Mediation.IMediationInterstitialAdapter p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialListener']/method[@name='onPresentScreen' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationInterstitialAdapter']]"
		[global::Android.Runtime.Register ("onPresentScreen", "(Lcom/google/ads/mediation/MediationInterstitialAdapter;)V", "GetOnPresentScreen_Lcom_google_ads_mediation_MediationInterstitialAdapter_Handler:Com.Google.Ads.Mediation.IMediationInterstitialListenerInvoker, AdMob")]
		void OnPresentScreen (global::Com.Google.Ads.Mediation.IMediationInterstitialAdapter p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.ads.mediation']/interface[@name='MediationInterstitialListener']/method[@name='onReceivedAd' and count(parameter)=1 and parameter[1][@type='com.google.ads.mediation.MediationInterstitialAdapter']]"
		[global::Android.Runtime.Register ("onReceivedAd", "(Lcom/google/ads/mediation/MediationInterstitialAdapter;)V", "GetOnReceivedAd_Lcom_google_ads_mediation_MediationInterstitialAdapter_Handler:Com.Google.Ads.Mediation.IMediationInterstitialListenerInvoker, AdMob")]
		void OnReceivedAd (global::Com.Google.Ads.Mediation.IMediationInterstitialAdapter p0);
	}

}
