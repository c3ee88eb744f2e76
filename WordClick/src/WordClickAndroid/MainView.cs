/*
 * Hosts the game screen as a RelativeLayout. DispatchDraw renders the model into the scene
 * rectangle, and touches go to the model. A self-reposting timer on the UI thread tracks the scene
 * size and adds or removes the logon, settings, help, register and web pages as the model state
 * demands. The scene is the area below the ad banner. Pages are placed below the view carrying
 * AdViewId, so addAdView should run first. If the banner fails, a white bar takes that id so those
 * rules still resolve. isDrawingM keeps the model tick from running in the middle of a draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Util;
using System.Drawing;
using WordClick.Model;
using Com.Google.Ads;

namespace WordClickAndroid
{
	public class MainView : RelativeLayout, IDisposable
	{
		public AdView adViewM;
		AdRequest adRequestM;
		WebView webViewM;
		WordClick.Model.WordClick wordClickM;
		WordClick.Model.Settings settingsM;
		bool isDrawingM;
		public SettingsView settingsViewM; 
		public LogonView logonViewM;

		/// <summary>
		/// Starts at 1×1 so DispatchDraw renders nothing until the first timer tick sets a real
		/// size, since rendering needs both sides larger than 1.
		/// </summary>
		System.Drawing.Rectangle sceneRectM = new System.Drawing.Rectangle (0, 0, 1, 1);

		public WebView webView {get {return webViewM;}}
		private WcBaseActivity wcBaseActivityM;
		public DuelView duelViewM;

		public MainView(WcBaseActivity wcBaseActivity, WordClick.Model.WordClick wordClick, Settings settings) : base(wcBaseActivity)
		{
			wcBaseActivityM = wcBaseActivity;
			settingsM = settings;
			wordClickM = wordClick;
		}

		public void deleteWebView()
		{
			// The web view was added to the parent by createWebView, so it is removed from there.
			// Clearing the field marks it gone.
			var viewGroup = (ViewGroup)Parent;
			viewGroup.RemoveView (webView);
			webViewM = null;
		}

		public void createWebView(string url)
		{
			RelativeLayout.LayoutParams paramsA = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent, RelativeLayout.LayoutParams.FillParent);
			paramsA.AddRule(LayoutRules.Below, WcBaseActivity.AdViewId);

			webViewM = new WebView(wcBaseActivityM);
			webViewM.SetWebViewClient(new MyWebViewClient(wcBaseActivityM));
			webViewM.Settings.JavaScriptEnabled = true;
			var viewGroup = (ViewGroup)Parent;
			// Added at index 0 and then raised, so it covers the game below the banner. It is
			// added to the parent, not to this view.
			viewGroup.AddView (webViewM, 0, paramsA);
			webViewM.BringToFront ();

			webViewM.LoadUrl (url);
			webViewM.RequestFocus();
}



		public void addAdView ()
		{
			try 
			{
				adViewM = new AdView(wcBaseActivityM, AdSize.Banner, "YOUR_ADMOB_PUBLISHER_ID");

				adRequestM = new AdRequest ();

				RelativeLayout.LayoutParams paramsA = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
				paramsA.AddRule (LayoutRules.AlignParentTop);
				AddView(adViewM, 0, paramsA);

				adViewM.BringToFront ();
				adViewM.Enabled = true;

				/* Asynchronously fetch a banner Ad. */
				adViewM.LoadAd(adRequestM);

				adViewM.Id = WcBaseActivity.AdViewId;

			}
			catch (System.Exception)
			{
				adRequestM = null;
				adViewM = null;

				RelativeLayout.LayoutParams paramsB = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent, 20);
				paramsB.AddRule (LayoutRules.Below, WcBaseActivity.MidViewId);
				View dwBLine = new View (wcBaseActivityM);
				dwBLine.Id = WcBaseActivity.AdViewId;
				AddView (dwBLine, 0, paramsB);
				dwBLine.BringToFront ();
				dwBLine.SetBackgroundColor (Android.Graphics.Color.White);
				dwBLine.Invalidate ();
			}

			// If the banner was created but is not visible, it is raised and made visible.
			if (adViewM != null && adViewM.Visibility != ViewStates.Visible)
			{
				adViewM.BringToFront ();
				adViewM.Visibility = ViewStates.Visible;
			}
		}

		public void createSettingsView()
		{
			// The timer calls this on every tick in some states, so the null check keeps a second
			// page from being added.
			if (settingsViewM == null)
			{
				RelativeLayout.LayoutParams paramsA = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent, RelativeLayout.LayoutParams.FillParent);
				paramsA.AddRule(LayoutRules.Below, WcBaseActivity.AdViewId);
				// The layout is inflated with attachToRoot false, so it can be added here with the
				// fill-below-banner params.
				settingsViewM = (SettingsView)this.wcBaseActivityM.LayoutInflater.Inflate (Resource.Layout.settings_view, this, false);
				AddView (settingsViewM, 0, paramsA);

				settingsViewM.BringToFront ();
			}
		}

		public void createDuelView()
		{
			if (this.duelViewM == null)
			{
				RelativeLayout.LayoutParams paramsA = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent, RelativeLayout.LayoutParams.FillParent);
				paramsA.AddRule(LayoutRules.Below, WcBaseActivity.AdViewId);
				this.duelViewM = (DuelView)wcBaseActivityM.LayoutInflater.Inflate (Resource.Layout.duel_view, this, false);
				AddView (this.duelViewM, 0, paramsA);

				this.duelViewM.BringToFront ();
			}



		}

		/// <summary>
		/// Runs on the UI thread and posts itself again each interval, so the loop keeps going only
		/// while the model exists. The first visibility change to Visible starts it.
		/// </summary>
		public void onTimerRun()
		{
			int tmpHeight = (adViewM != null) ? adViewM.Height : 0;
			// Example: a view of 480×800 with a banner of height 50 gives a scene of (0, 50, 480,
			// 750).
			var tmpSceneRect = new System.Drawing.Rectangle(0, tmpHeight, this.Width, this.Height - tmpHeight);

			// Rectangle compares by value, so pages are resized only when the size really changes,
			// not on every tick.
			if (tmpSceneRect != sceneRectM)
			{
				sceneRectM = tmpSceneRect;
				if (settingsViewM != null) 
				{
					settingsViewM.resizeCtrls ();
				}

				if (logonViewM != null) 
				{
					logonViewM.resizeCtrls ();
				}

				if (duelViewM != null)
				{
					duelViewM.resizeCtrls ();
				}
			}

			if (wcBaseActivityM.wordClick != null)
			{
				if (settingsViewM != null)
				{
					// The help page follows the state. It is created when the state becomes help
					// and deleted when the state leaves help.
					if (settingsViewM.helpView == null && wordClickM.state == WordClick.Model.WordClick.State.SETUP_GAME_HELP)
					{
						settingsViewM.createHelpView ();
					}
				
					if (settingsViewM.helpView != null && wordClickM.state != WordClick.Model.WordClick.State.SETUP_GAME_HELP)
					{
						settingsViewM.deleteHelpView ();
					}
				}
				
				if (logonViewM != null && logonViewM.registerView != null && wordClickM.state != WordClick.Model.WordClick.State.SETUP_GAME_REGISTER)
				{
					logonViewM.deleteRegisterView ();
				}

				// Switching to idle before opening the page makes this a one-shot, so the next
				// tick does not open a second web view.
				if (wordClickM.state == WordClick.Model.WordClick.State.IDLE_CHECKING_HIGH_SCORE)
				{
					wordClickM.changeToStateIdle ();
					createWebView (wordClickM.getUserHighScoreUrl ());
				}

				if (wordClickM.state == WordClick.Model.WordClick.State.SETUP_GAME_LOGON)
				{
					
					// Online games get the logon page. Other game types skip it and go straight to
					// the settings page.
					if (wordClickM.gameType == WordClick.Model.WordClick.GameType.Online)
					{

						if (wordClickM.gameType == WordClick.Model.WordClick.GameType.Online && logonViewM == null)
						{
							RelativeLayout.LayoutParams paramsA = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent, RelativeLayout.LayoutParams.FillParent);
							paramsA.AddRule(LayoutRules.Below, WcBaseActivity.AdViewId);
							logonViewM = (LogonView)wcBaseActivityM.LayoutInflater.Inflate (Resource.Layout.logon_view, this, false);
							AddView (logonViewM, 0, paramsA);

							logonViewM.BringToFront ();
						}
					}
					else if (settingsViewM == null)
					{
						createSettingsView();
					}
				}

				if (wordClickM.state == WordClick.Model.WordClick.State.SETUP_GAME && settingsViewM == null)
				{
					createSettingsView();
				}


				// A tick that lands while DispatchDraw is running is skipped, so the model is not
				// advanced in the middle of a render.
				if (!isDrawingM)
				{
					wordClickM.onTimer (DateTime.Now);
					this.Invalidate ();
				}

				// The model chooses how long to wait before the next tick.
				var renderInterval = (int)wordClickM.getAdvicedRenderInterval().TotalMilliseconds;
			
				PostDelayed(() => this.onTimerRun(), renderInterval);
			}
		}

		protected override void OnWindowVisibilityChanged(ViewStates visibility)
		{
			base.OnWindowVisibilityChanged (visibility);

			// Later changes to Visible are ignored, so only one timer loop ever runs.
			if (visibility == ViewStates.Visible && !timerRunningM)
			{
				timerRunningM = true;
				onTimerRun ();
			}
		}

		bool timerRunningM;
		static BitmapDrawable s_ctrlBgM;

		protected override void DispatchDraw(Canvas canvas)
		{
			isDrawingM = true;
			var graphics = new System.Drawing.Graphics (canvas);

			// The model is rendered first, and base.DispatchDraw then draws the child pages on
			// top.
			if (sceneRectM.Width > 1 && sceneRectM.Height > 1)
			{
				wordClickM.render (graphics, sceneRectM, DateTime.Now);
			}

			isDrawingM = false;
			base.DispatchDraw(canvas);
		}

		public override bool OnTouchEvent(MotionEvent @event)
		{
		    MotionEventActions action = @event.Action;

		    // Only the Down action goes to the model, with view coordinates and the scene
		    // rectangle. Returning true claims every event, so the view keeps receiving the rest
		    // of the gesture.
		    if (action == MotionEventActions.Down) 
			{
				DateTime tmpTime = DateTime.Now;
				int x = (int)@event.GetX ();
				int y = (int)@event.GetY ();

				wordClickM.onTouch (sceneRectM, new System.Drawing.Point(x, y), tmpTime);
		    }

		    return true;
		}

		/// <summary>
		/// Sizes the page's controls' text to the scene, as the game sizes its buttons. A list's null
		/// entries are passed over, since a page's fields stay null until its first show.
		/// </summary>
		public void resizeCtrls(List<Spinner> spinners, List<EditText> editTexts, List<TextView> textViews, List<Button> btns, List<AutoCompleteTextView> autocompleteViews)
		{
			float emSize = wordClickM.getBtnEmSize(sceneRectM);
			var views = new List<TextView>();
			foreach (var list in new System.Collections.IEnumerable[] { editTexts, textViews, btns, autocompleteViews })
			{
				if (list != null)
				{
					views.AddRange(list.OfType<TextView>());
				}
			}
			views.ForEach(x => x.SetTextSize(ComplexUnitType.Px, emSize));
			if (spinners != null)
			{
				foreach (var adapter in spinners.Where(x => x != null).Select(x => x.Adapter).OfType<MyTextAdapter>())
				{
					adapter.setEmSize((int)emSize);
				}
			}
		}

		internal void deleteSettingsView()
		{
			RemoveView (settingsViewM);
			settingsViewM = null;
			this.Invalidate ();
		}

		internal void deleteLogonView()
		{
			RemoveView (logonViewM); 
			logonViewM = null;

		}

		internal void deleteDuelView()
		{
			RemoveView (duelViewM); 
			duelViewM = null;
		}

		internal void deleteBuyWordClickView()
		{
			// Only the model state changes here. No view is removed by this method.
			wordClickM.changeToStateCanceled ("", false);
		}

		/// <summary>
		/// The explicit interface member forwards to the Dispose inherited from the Java binding
		/// base class.
		/// </summary>
		void IDisposable.Dispose ()
		{
			Dispose ();
		}
	}
}
