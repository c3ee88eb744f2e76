/*
 * A WebView client for the web pages that claims the Back key. Returning true tells the WebView
 * not to handle Back, which leaves that key to the activity.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Views;

namespace WordClickAndroid
{
	public class MyWebViewClient : WebViewClient
	{
		WcBaseActivity wcBaseActivityM;

		public MyWebViewClient (WcBaseActivity wcBaseActivity)
		{
			wcBaseActivityM = wcBaseActivity;
		}

		public override bool ShouldOverrideKeyEvent (WebView webView, KeyEvent e)
		{
			bool handled = false;

			if (e.KeyCode == Keycode.Back)
			{
				handled = true;
			}
			else
			{
				handled = base.ShouldOverrideKeyEvent(webView, e);
			}

			return handled;

		}
	}
}
