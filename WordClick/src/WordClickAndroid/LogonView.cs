/*
 * Shows the logon page that MainView inflates from a layout when the model asks for an online
 * logon. On the first time it becomes visible, the page binds its edit texts and fills them from
 * the saved settings. It then sizes their text through the parent MainView and shows the controls
 * only while no message box is open. Pressing logon stores the credentials and runs the logon on a
 * thread-pool thread. On success, it posts back to the UI thread to swap this page for the
 * settings page. Pressing register lays a WebView over the parent, and MainView's timer removes it
 * through deleteRegisterView once the model leaves the register state.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Android.Content;
using Android.Webkit;
using System.Threading;
using WordClick.Model;

namespace WordClickAndroid
{
	public class LogonView : LinearLayout
	{
		private EditText usernameEdittextM; 
		private EditText passwordEdittextM;
		private WordClick.Model.WordClick wordClickM;
		private Settings settingsM;
		private bool initializedM;
		private WebView registerViewM;
		WcBaseActivity wcBaseActivityM;

		public WebView registerView {get {return registerViewM;}}

		static LogonView s_createView(WcBaseActivity wcBaseActivity)
		{
			IAttributeSet attributeSet = Android.Util.Xml.AsAttributeSet(wcBaseActivity.Resources.GetXml(Resource.Layout.logon_view));
			return new LogonView(wcBaseActivity, attributeSet);
		}

		public LogonView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// The context must be a WcBaseActivity, or this cast throws InvalidCastException. The
			// settings and model are read from that activity once and kept for the life of the
			// view.
			this.Initialize ((WcBaseActivity)context);
		}

		private void Initialize(WcBaseActivity wcBaseActivity)
		{
			wcBaseActivityM = wcBaseActivity;
			settingsM = wcBaseActivityM.settings;
			wordClickM = wcBaseActivityM.wordClick;
		}

		/// <summary>
		/// Before the first visible window change, both edit text fields are still null, so null
		/// entries land in the edit text list. The resize path skips them.
		/// </summary>
		public void getCtrls(List<EditText> editTexts, List<TextView> textViews)
		{
			textViews.Add (this.FindViewById<TextView> (Resource.Id.label_username));
			editTexts.Add (usernameEdittextM);

			textViews.Add (this.FindViewById<TextView> (Resource.Id.label_password));
			editTexts.Add (passwordEdittextM);
		}

		public void resizeCtrls()
		{
			var editTexts = new List<EditText> ();
			var textViews = new List<TextView> ();

			getCtrls (editTexts, textViews);

			var mainView = (MainView)Parent;
			mainView.resizeCtrls (null, editTexts, textViews, null, null);

			this.Invalidate ();
		}

		public void showCtrls(bool show)
		{
			// Before the fields are bound, the lambdas below meet null edit texts, and the empty
			// catch swallows that or any other failure.
			try
			{
				var editTexts = new List<EditText> ();
				var textViews = new List<TextView> ();

				getCtrls (editTexts, textViews);

				editTexts.ForEach (x => x.Visibility = (show ? ViewStates.Visible : ViewStates.Invisible)); 
				textViews.ForEach (x => x.Visibility = (show ? ViewStates.Visible : ViewStates.Invisible));
			}
			catch {}
		}



		protected override void OnWindowVisibilityChanged (ViewStates visibility)
		{
			base.OnWindowVisibilityChanged (visibility);

			if (visibility == ViewStates.Visible) 
			{
				// The guard makes the binding run once, although the window can become visible
				// many times. The fields must be set before resizeCtrls and showCtrls, which read
				// them through getCtrls.
				if (!initializedM)
				{
					initializedM = true;

					usernameEdittextM = wcBaseActivityM.FindViewById<EditText>(Resource.Id.edittext_username);
					usernameEdittextM.Text = settingsM.username;
					passwordEdittextM = this.FindViewById<EditText>(Resource.Id.edittext_password);
					passwordEdittextM.Text = settingsM.password;

					resizeCtrls ();
					// Controls stay hidden while any message box is queued, so they do not show
					// through it.
					showCtrls (wordClickM.msgBoxMgr.wcMsgBoxes.Count == 0);

				}
			}
		}

		public void onLogonClicked(object o, EventArgs ea)
		{
			// Parent is read here on the UI thread and captured for the worker lambda.
			var mainView = (MainView)Parent;

			wordClickM.setCredentials(usernameEdittextM.Text, passwordEdittextM.Text);

			// The logon call runs off the UI thread, and the view changes are posted back because
			// views may only be changed on the UI thread. When logon fails, nothing changes on
			// screen.
			ThreadPool.QueueUserWorkItem(x => 
			    {
					if (wordClickM.logonAndStartMsgHandler())
					{
				    	mainView.Post(new Action(
						()=>{
							// The settings page is added before this page is removed, so the
							// parent always holds a page.
							mainView.createSettingsView();
							mainView.deleteLogonView();
						}
						));
					}
				}
		    );



		}

		public void deleteRegisterView()
		{
			// Resetting the state to logon comes first. The field is cleared afterward, so
			// MainView's timer check on registerView does not call this again on the next tick.
			wordClickM.changeToStateSetupLogon();
			var viewGroup = (ViewGroup)Parent;
			viewGroup.RemoveView (registerViewM);

			registerViewM = null;
		}

		public void onRegisterClicked(object o, EventArgs ea)
		{
			// Filling the parent below the view with the ad id keeps the banner, or the white bar
			// that replaces it, uncovered.
			RelativeLayout.LayoutParams paramsA = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent, RelativeLayout.LayoutParams.FillParent);
			paramsA.AddRule(LayoutRules.Below, WcBaseActivity.AdViewId);




			registerViewM = new WebView(wcBaseActivityM);
			registerViewM.SetWebViewClient(new MyWebViewClient(wcBaseActivityM));
			registerViewM.Settings.JavaScriptEnabled = true;
			var viewGroup = (ViewGroup)Parent;
			// The WebView goes into the parent at index 0 and is then raised with BringToFront, so
			// it draws above this page.
			viewGroup.AddView (registerViewM, 0, paramsA);
			registerViewM.BringToFront ();

			registerViewM.LoadUrl (wordClickM.getWebRegisterUrl());
			registerViewM.RequestFocus();
		}
	}
}
