/*
 * Exposes the Java class com/google/ads/mediation/admob/AdMobAdapter to managed code through JNI,
 * and lets Java calls reach managed overrides. Each Java method has two routes. The managed
 * virtual member looks up and caches a jmethodID in a static field, then invokes it on Handle. A
 * static n_ callback, handed out by a handler getter named in the Register attribute, takes calls
 * from Java and routes them into that virtual member. Every call checks GetType() against
 * ThresholdType: the exact type dispatches virtually, while a subclass dispatches nonvirtually to
 * ThresholdClass. The cached IDs, delegates and class handle are static, filled lazily on first
 * use and shared by all instances. The two explicit interface members narrow loosely typed
 * parameters and forward to the public virtual methods.
 */
using System;
using System.Text;
using Android.Runtime;
using Android.Views;

namespace Com.Google.Ads.Mediation.Admob
{
	/// <summary>
	/// DoNotGenerateAcw=true marks this as a binding to a Java class that already exists, so no
	/// Java wrapper class is produced for it; the class name string must match the Java class
	/// exactly or every lookup through class_ref fails.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/ads/mediation/admob/AdMobAdapter", DoNotGenerateAcw=true)]
	public class AdMobAdapter : global::Java.Lang.Object, global::Com.Google.Ads.Mediation.IMediationBannerAdapter, global::Com.Google.Ads.Mediation.IMediationInterstitialAdapter {
		/// <summary>
		/// Cached class reference, zero until class_ref is first read; `new` hides the same-named
		/// field inherited from Java.Lang.Object so this class keeps its own handle.
		/// </summary>
		internal static new IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// FindClass with a ref argument resolves the class only while java_class_handle is
				// zero and stores the result there, so later reads reuse the stored handle.
				return JNIEnv.FindClass ("com/google/ads/mediation/admob/AdMobAdapter", ref java_class_handle);
			}
		}

		/// <summary>
		/// Each member compares GetType() with ThresholdType; a mismatch means the object is a
		/// managed subclass, and the call then goes nonvirtually to ThresholdClass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (AdMobAdapter); }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java instance; transfer tells the wrapper
		/// whether it takes ownership of javaReference or must leave it to the caller.
		/// </summary>
		protected AdMobAdapter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Constructor method ID, looked up once and then reused by every construction of the exact
		/// AdMobAdapter type.
		/// </summary>
		static IntPtr id_ctor;
		[Register (".ctor", "()V", "")]
		public unsafe AdMobAdapter () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means a Java peer is already attached (for example when Java
			// created the object first), so a second Java object is not created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A managed subclass must get a Java object of its own wrapper class, taken from
				// GetType(), so that Java calls reach its overrides; the cached id_ctor belongs to
				// class_ref and is not used for that case.
				if (GetType () != typeof (AdMobAdapter)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				// Only the exact AdMobAdapter type reaches here, so the constructor ID can be
				// cached against class_ref.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// StartCreateInstance allocates the Java object and TransferLocalRef gives the
				// returned local reference to this wrapper; FinishCreateInstance then runs the
				// "()V" constructor on that object.
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		/// <summary>
		/// Delegate wrapping n_GetAdditionalParametersType, created once;
		/// id_getAdditionalParametersType holds the matching Java method ID.
		/// </summary>
		static Delegate cb_getAdditionalParametersType;
		static IntPtr id_getAdditionalParametersType;
		/// <summary>
		/// Named as the third argument of the Register attribute on the getter below; the runtime
		/// calls it to obtain the delegate that it registers as the native implementation Java
		/// invokes.
		/// </summary>
		static Delegate GetGetAdditionalParametersTypeHandler ()
		{
			if (cb_getAdditionalParametersType == null)
				cb_getAdditionalParametersType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAdditionalParametersType);
			return cb_getAdditionalParametersType;
		}

		/// <summary>
		/// Java enters here: native__this is mapped to its managed peer without taking ownership,
		/// the virtual property is read so any override runs, and the result goes back to Java as a
		/// new local reference.
		/// </summary>
		static IntPtr n_GetAdditionalParametersType (IntPtr jnienv, IntPtr native__this)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.AdditionalParametersType);
		}

		/// <summary>
		/// Returns a managed wrapper of a Java Class; TransferLocalRef lets the wrapper own the
		/// local reference that the JNI call returned.
		/// </summary>
		public virtual unsafe global::Java.Lang.Class AdditionalParametersType {
			[Register ("getAdditionalParametersType", "()Ljava/lang/Class;", "GetGetAdditionalParametersTypeHandler")]
			get {
				if (id_getAdditionalParametersType == IntPtr.Zero)
					id_getAdditionalParametersType = JNIEnv.GetMethodID (class_ref, "getAdditionalParametersType", "()Ljava/lang/Class;");
				try {

					// A subclass gets a nonvirtual call against ThresholdClass, so a base call
					// from an override runs the Java implementation instead of going through the
					// subclass's Java wrapper back into n_GetAdditionalParametersType and the same
					// override again; that method ID is fetched on every call, not cached.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<Java.Lang.Class> (JNIEnv.CallObjectMethod  (Handle, id_getAdditionalParametersType), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<Java.Lang.Class> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAdditionalParametersType", "()Ljava/lang/Class;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached callback delegate and method ID for getBannerView, filled on first use like the
		/// other pairs.
		/// </summary>
		static Delegate cb_getBannerView;
		static IntPtr id_getBannerView;
		/// <summary>
		/// Handler named by the Register attribute on the BannerView getter, used by the runtime
		/// when it binds Java's getBannerView to managed code.
		/// </summary>
		static Delegate GetGetBannerViewHandler ()
		{
			if (cb_getBannerView == null)
				cb_getBannerView = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetBannerView);
			return cb_getBannerView;
		}

		/// <summary>
		/// Java entry for getBannerView: finds the managed peer, reads the virtual BannerView so an
		/// override runs, and returns the view as a local reference.
		/// </summary>
		static IntPtr n_GetBannerView (IntPtr jnienv, IntPtr native__this)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.BannerView);
		}

		/// <summary>
		/// Wraps the Java View returned by getBannerView; the wrapper takes ownership of the
		/// returned local reference.
		/// </summary>
		public virtual unsafe global::Android.Views.View BannerView {
			[Register ("getBannerView", "()Landroid/view/View;", "GetGetBannerViewHandler")]
			get {
				if (id_getBannerView == IntPtr.Zero)
					id_getBannerView = JNIEnv.GetMethodID (class_ref, "getBannerView", "()Landroid/view/View;");
				try {

					// Same split as the other members: virtual call for the exact type, nonvirtual
					// call to ThresholdClass for a subclass so a base call does not recurse.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<Android.Views.View> (JNIEnv.CallObjectMethod  (Handle, id_getBannerView), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<Android.Views.View> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getBannerView", "()Landroid/view/View;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Callback delegate and method ID for getServerParametersType, both lazily filled and
		/// shared across instances.
		/// </summary>
		static Delegate cb_getServerParametersType;
		static IntPtr id_getServerParametersType;
		/// <summary>
		/// Handler that the Register attribute on ServerParametersType names; creates the callback
		/// delegate once.
		/// </summary>
		static Delegate GetGetServerParametersTypeHandler ()
		{
			if (cb_getServerParametersType == null)
				cb_getServerParametersType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetServerParametersType);
			return cb_getServerParametersType;
		}

		/// <summary>
		/// Java entry for getServerParametersType: maps the receiver, reads the virtual property
		/// and returns a local reference for Java to use.
		/// </summary>
		static IntPtr n_GetServerParametersType (IntPtr jnienv, IntPtr native__this)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.ServerParametersType);
		}

		/// <summary>
		/// Returns the Class wrapper that the Java getServerParametersType gives back.
		/// </summary>
		public virtual unsafe global::Java.Lang.Class ServerParametersType {
			[Register ("getServerParametersType", "()Ljava/lang/Class;", "GetGetServerParametersTypeHandler")]
			get {
				if (id_getServerParametersType == IntPtr.Zero)
					id_getServerParametersType = JNIEnv.GetMethodID (class_ref, "getServerParametersType", "()Ljava/lang/Class;");
				try {

					// Exact type uses the cached ID with a virtual call; a subclass calls the Java
					// implementation directly through ThresholdClass.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<Java.Lang.Class> (JNIEnv.CallObjectMethod  (Handle, id_getServerParametersType), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<Java.Lang.Class> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getServerParametersType", "()Ljava/lang/Class;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// The two Java overloads of "a" are told apart only by their JNI signatures, which is why
		/// each field and handler name spells out the parameter types.
		/// </summary>
		static Delegate cb_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_;
		static IntPtr id_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_;
		/// <summary>
		/// Handler named by the Register attribute on the three-argument A; its delegate takes the
		/// JNI environment, the receiver and three argument references and returns a reference.
		/// </summary>
		static Delegate GetA_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_Handler ()
		{
			if (cb_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_ == null)
				cb_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_A_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_);
			return cb_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_;
		}

		/// <summary>
		/// Java entry for the three-argument "a": each reference is wrapped without taking
		/// ownership, since it belongs to the JNI call, and the Java string is copied into a
		/// managed string before the virtual A runs.
		/// </summary>
		static IntPtr n_A_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.AdSize p1 = global::Java.Lang.Object.GetObject<Com.Google.Ads.AdSize> (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.A (p0, p1, p2));
			return __ret;
		}

		/// <summary>
		/// The JNI signature must match the Java method exactly (Activity, AdSize, String returning
		/// AdView), or GetMethodID finds no method.
		/// </summary>
		[Register ("a", "(Landroid/app/Activity;Lcom/google/ads/AdSize;Ljava/lang/String;)Lcom/google/ads/AdView;", "GetA_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_Handler")]
		protected virtual unsafe global::Com.Google.Ads.AdView A (global::Android.App.Activity p0, global::Com.Google.Ads.AdSize p1, string p2)
		{
			if (id_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_ == IntPtr.Zero)
				id_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "a", "(Landroid/app/Activity;Lcom/google/ads/AdSize;Ljava/lang/String;)Lcom/google/ads/AdView;");
			// The managed string becomes a new Java string local reference that this method owns,
			// so the finally block below deletes it whether the call returns or throws.
			IntPtr native_p2 = JNIEnv.NewString (p2);
			try {
				// Arguments go in the stack-allocated JValue array in the order of the JNI
				// signature; p0 and p1 are passed as the Java references their wrappers hold.
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (native_p2);

				global::Com.Google.Ads.AdView __ret;
				// Virtual call for the exact type; a subclass calls the Java "a" through
				// ThresholdClass so a base call from an override does not loop back into it.
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<Com.Google.Ads.AdView> (JNIEnv.CallObjectMethod  (Handle, id_a_Landroid_app_Activity_Lcom_google_ads_AdSize_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<Com.Google.Ads.AdView> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "a", "(Landroid/app/Activity;Lcom/google/ads/AdSize;Ljava/lang/String;)Lcom/google/ads/AdView;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				// Releases the Java string made above; the returned AdView was already taken over
				// by its wrapper with TransferLocalRef.
				JNIEnv.DeleteLocalRef (native_p2);
			}
		}

		/// <summary>
		/// Callback and method ID for the two-argument overload of "a", kept separate from the
		/// three-argument pair.
		/// </summary>
		static Delegate cb_a_Landroid_app_Activity_Ljava_lang_String_;
		static IntPtr id_a_Landroid_app_Activity_Ljava_lang_String_;
		/// <summary>
		/// Handler that the Register attribute on the two-argument A names; it builds a delegate
		/// over n_A_Landroid_app_Activity_Ljava_lang_String_.
		/// </summary>
		static Delegate GetA_Landroid_app_Activity_Ljava_lang_String_Handler ()
		{
			if (cb_a_Landroid_app_Activity_Ljava_lang_String_ == null)
				cb_a_Landroid_app_Activity_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_A_Landroid_app_Activity_Ljava_lang_String_);
			return cb_a_Landroid_app_Activity_Ljava_lang_String_;
		}

		/// <summary>
		/// Java entry for the two-argument "a": wraps the Activity, copies the string, calls the
		/// virtual A and returns the result as a local reference.
		/// </summary>
		static IntPtr n_A_Landroid_app_Activity_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.A (p0, p1));
			return __ret;
		}

		/// <summary>
		/// Overload with signature (Activity, String) returning InterstitialAd; it is distinct from
		/// the AdView overload only through its parameter list.
		/// </summary>
		[Register ("a", "(Landroid/app/Activity;Ljava/lang/String;)Lcom/google/ads/InterstitialAd;", "GetA_Landroid_app_Activity_Ljava_lang_String_Handler")]
		protected virtual unsafe global::Com.Google.Ads.InterstitialAd A (global::Android.App.Activity p0, string p1)
		{
			if (id_a_Landroid_app_Activity_Ljava_lang_String_ == IntPtr.Zero)
				id_a_Landroid_app_Activity_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "a", "(Landroid/app/Activity;Ljava/lang/String;)Lcom/google/ads/InterstitialAd;");
			// Java copy of p1, owned here and deleted in the finally block after the call.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// Two JValue slots in signature order: the Activity reference, then the new Java
				// string.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);

				global::Com.Google.Ads.InterstitialAd __ret;
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<Com.Google.Ads.InterstitialAd> (JNIEnv.CallObjectMethod  (Handle, id_a_Landroid_app_Activity_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<Com.Google.Ads.InterstitialAd> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "a", "(Landroid/app/Activity;Ljava/lang/String;)Lcom/google/ads/InterstitialAd;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				// Frees the string reference even when the Java call throws.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Callback delegate and cached method ID for the void "destroy" method.
		/// </summary>
		static Delegate cb_destroy;
		static IntPtr id_destroy;
		static Delegate GetDestroyHandler ()
		{
			if (cb_destroy == null)
				cb_destroy = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Destroy);
			return cb_destroy;
		}

		/// <summary>
		/// Java entry for destroy: maps the receiver and calls the virtual Destroy so an override
		/// runs.
		/// </summary>
		static void n_Destroy (IntPtr jnienv, IntPtr native__this)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Destroy ();
		}

		[Register ("destroy", "()V", "GetDestroyHandler")]
		public virtual unsafe void Destroy ()
		{
			if (id_destroy == IntPtr.Zero)
				id_destroy = JNIEnv.GetMethodID (class_ref, "destroy", "()V");
			try {
				// No return value to wrap; the same threshold check picks a virtual or a
				// nonvirtual call.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_destroy);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "destroy", "()V"));
			} finally {
			}
		}

		/// <summary>
		/// Callback and method ID for requestBannerAd; the long names encode the six parameter
		/// types of its JNI signature.
		/// </summary>
		static Delegate cb_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_;
		static IntPtr id_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_;
		/// <summary>
		/// Handler named by the Register attribute on RequestBannerAd; it creates the
		/// eight-parameter delegate (environment, receiver, six arguments) once.
		/// </summary>
		static Delegate GetRequestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_Handler ()
		{
			if (cb_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ == null)
				cb_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_RequestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_);
			return cb_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_;
		}

		/// <summary>
		/// Java entry for requestBannerAd: all six references are wrapped with DoNotTransfer,
		/// because the JNI frame keeps ownership, and are then passed in order to the virtual
		/// RequestBannerAd.
		/// </summary>
		static void n_RequestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3, IntPtr native_p4, IntPtr native_p5)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The listener arrives as a Java interface reference and is wrapped as
			// IMediationBannerListener; the remaining lines wrap the concrete class types.
			global::Com.Google.Ads.Mediation.IMediationBannerListener p0 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.IMediationBannerListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p1 = global::Java.Lang.Object.GetObject<Android.App.Activity> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters p2 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.AdSize p3 = global::Java.Lang.Object.GetObject<Com.Google.Ads.AdSize> (native_p3, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.Mediation.MediationAdRequest p4 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.MediationAdRequest> (native_p4, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras p5 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras> (native_p5, JniHandleOwnership.DoNotTransfer);
			__this.RequestBannerAd (p0, p1, p2, p3, p4, p5);
		}

		/// <summary>
		/// Strongly typed banner request: takes AdMobAdapterServerParameters and
		/// AdMobAdapterExtras, where the interface form takes plain Java objects.
		/// </summary>
		[Register ("requestBannerAd", "(Lcom/google/ads/mediation/MediationBannerListener;Landroid/app/Activity;Lcom/google/ads/mediation/admob/AdMobAdapterServerParameters;Lcom/google/ads/AdSize;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/admob/AdMobAdapterExtras;)V", "GetRequestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_Handler")]
		public virtual unsafe void RequestBannerAd (global::Com.Google.Ads.Mediation.IMediationBannerListener p0, global::Android.App.Activity p1, global::Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters p2, global::Com.Google.Ads.AdSize p3, global::Com.Google.Ads.Mediation.MediationAdRequest p4, global::Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras p5)
		{
			if (id_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ == IntPtr.Zero)
				id_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ = JNIEnv.GetMethodID (class_ref, "requestBannerAd", "(Lcom/google/ads/mediation/MediationBannerListener;Landroid/app/Activity;Lcom/google/ads/mediation/admob/AdMobAdapterServerParameters;Lcom/google/ads/AdSize;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/admob/AdMobAdapterExtras;)V");
			try {
				// Six slots whose order must follow the JNI signature; swapping two would pass
				// Java arguments of the wrong type into those slots.
				JValue* __args = stackalloc JValue [6];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				__args [4] = new JValue (p4);
				__args [5] = new JValue (p5);
				// Subclasses call the Java requestBannerAd nonvirtually through ThresholdClass and
				// look up its ID on each call; the exact type uses the cached ID.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_requestBannerAd_Lcom_google_ads_mediation_MediationBannerListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_AdSize_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "requestBannerAd", "(Lcom/google/ads/mediation/MediationBannerListener;Landroid/app/Activity;Lcom/google/ads/mediation/admob/AdMobAdapterServerParameters;Lcom/google/ads/AdSize;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/admob/AdMobAdapterExtras;)V"), __args);
			} finally {
			}
		}

		/// <summary>
		/// Callback and method ID for requestInterstitialAd, whose signature has five parameters
		/// and no AdSize.
		/// </summary>
		static Delegate cb_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_;
		static IntPtr id_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_;
		/// <summary>
		/// Handler named by the Register attribute on RequestInterstitialAd; builds the
		/// seven-parameter delegate once and reuses it.
		/// </summary>
		static Delegate GetRequestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_Handler ()
		{
			if (cb_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ == null)
				cb_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_RequestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_);
			return cb_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_;
		}

		/// <summary>
		/// Java entry for requestInterstitialAd: wraps the five references without taking ownership
		/// and forwards them to the virtual method in signature order.
		/// </summary>
		static void n_RequestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3, IntPtr native_p4)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.Mediation.IMediationInterstitialListener p0 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.IMediationInterstitialListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p1 = global::Java.Lang.Object.GetObject<Android.App.Activity> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters p2 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.Mediation.MediationAdRequest p3 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.MediationAdRequest> (native_p3, JniHandleOwnership.DoNotTransfer);
			global::Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras p4 = global::Java.Lang.Object.GetObject<Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras> (native_p4, JniHandleOwnership.DoNotTransfer);
			__this.RequestInterstitialAd (p0, p1, p2, p3, p4);
		}

		/// <summary>
		/// Strongly typed interstitial request, mirroring the banner request without the AdSize
		/// parameter.
		/// </summary>
		[Register ("requestInterstitialAd", "(Lcom/google/ads/mediation/MediationInterstitialListener;Landroid/app/Activity;Lcom/google/ads/mediation/admob/AdMobAdapterServerParameters;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/admob/AdMobAdapterExtras;)V", "GetRequestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_Handler")]
		public virtual unsafe void RequestInterstitialAd (global::Com.Google.Ads.Mediation.IMediationInterstitialListener p0, global::Android.App.Activity p1, global::Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters p2, global::Com.Google.Ads.Mediation.MediationAdRequest p3, global::Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras p4)
		{
			if (id_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ == IntPtr.Zero)
				id_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_ = JNIEnv.GetMethodID (class_ref, "requestInterstitialAd", "(Lcom/google/ads/mediation/MediationInterstitialListener;Landroid/app/Activity;Lcom/google/ads/mediation/admob/AdMobAdapterServerParameters;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/admob/AdMobAdapterExtras;)V");
			try {
				// Five slots in JNI signature order: listener, Activity, server parameters, ad
				// request, extras.
				JValue* __args = stackalloc JValue [5];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				__args [4] = new JValue (p4);
				// Virtual call for the exact type, nonvirtual call through ThresholdClass for a
				// subclass.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_requestInterstitialAd_Lcom_google_ads_mediation_MediationInterstitialListener_Landroid_app_Activity_Lcom_google_ads_mediation_admob_AdMobAdapterServerParameters_Lcom_google_ads_mediation_MediationAdRequest_Lcom_google_ads_mediation_admob_AdMobAdapterExtras_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "requestInterstitialAd", "(Lcom/google/ads/mediation/MediationInterstitialListener;Landroid/app/Activity;Lcom/google/ads/mediation/admob/AdMobAdapterServerParameters;Lcom/google/ads/mediation/MediationAdRequest;Lcom/google/ads/mediation/admob/AdMobAdapterExtras;)V"), __args);
			} finally {
			}
		}

		/// <summary>
		/// Callback delegate and method ID for the void, argument-free showInterstitial.
		/// </summary>
		static Delegate cb_showInterstitial;
		static IntPtr id_showInterstitial;
		static Delegate GetShowInterstitialHandler ()
		{
			if (cb_showInterstitial == null)
				cb_showInterstitial = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ShowInterstitial);
			return cb_showInterstitial;
		}

		/// <summary>
		/// Java entry for showInterstitial: maps the receiver and runs the virtual
		/// ShowInterstitial.
		/// </summary>
		static void n_ShowInterstitial (IntPtr jnienv, IntPtr native__this)
		{
			AdMobAdapter __this = global::Java.Lang.Object.GetObject<AdMobAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowInterstitial ();
		}

		[Register ("showInterstitial", "()V", "GetShowInterstitialHandler")]
		public virtual unsafe void ShowInterstitial ()
		{
			if (id_showInterstitial == IntPtr.Zero)
				id_showInterstitial = JNIEnv.GetMethodID (class_ref, "showInterstitial", "()V");
			try {
				// Same threshold dispatch as Destroy; nothing is returned or released.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_showInterstitial);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showInterstitial", "()V"));
			} finally {
			}
		}
		/// <summary>
		/// The interface declares the server parameters and extras as Java.Lang.Object; JavaCast
		/// turns them into the concrete wrapper types, and the call then forwards to the public
		/// virtual RequestBannerAd so overrides also run for calls made through the interface.
		/// </summary>
		void global::Com.Google.Ads.Mediation.IMediationBannerAdapter.RequestBannerAd (global::Com.Google.Ads.Mediation.IMediationBannerListener p0, global::Android.App.Activity p1, global::Java.Lang.Object p2, global::Com.Google.Ads.AdSize p3, global::Com.Google.Ads.Mediation.MediationAdRequest p4, global::Java.Lang.Object p5)
		{
			RequestBannerAd (p0, p1, global::Java.Interop.JavaObjectExtensions.JavaCast<global::Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters> (p2), p3, p4, global::Java.Interop.JavaObjectExtensions.JavaCast<global::Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras> (p5));
		}

		/// <summary>
		/// Interstitial counterpart: casts p2 to AdMobAdapterServerParameters and p4 to
		/// AdMobAdapterExtras, then forwards to the virtual RequestInterstitialAd.
		/// </summary>
		void global::Com.Google.Ads.Mediation.IMediationInterstitialAdapter.RequestInterstitialAd (global::Com.Google.Ads.Mediation.IMediationInterstitialListener p0, global::Android.App.Activity p1, global::Java.Lang.Object p2, global::Com.Google.Ads.Mediation.MediationAdRequest p3, global::Java.Lang.Object p4)
		{
			RequestInterstitialAd (p0, p1, global::Java.Interop.JavaObjectExtensions.JavaCast<global::Com.Google.Ads.Mediation.Admob.AdMobAdapterServerParameters> (p2), p3, global::Java.Interop.JavaObjectExtensions.JavaCast<global::Com.Google.Ads.Mediation.Admob.AdMobAdapterExtras> (p4));
		}
	}
}
