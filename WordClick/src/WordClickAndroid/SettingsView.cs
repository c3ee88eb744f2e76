/*
 * Builds and drives the game's settings screen: the first time its window becomes visible it looks
 * up its spinners and button, fills them from the dictionary names, a start-level table, the
 * settings' finish-score choices and the opponent list, and selects the stored values. The
 * opponent list is filled at once and then, for online games, reloaded on a thread-pool thread,
 * with the result applied on the UI thread through Post. The play handler writes the selections
 * back into the settings and switches the game to running, after a background logon when online. A
 * help page read from an asset can be laid over the screen and removed again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using WordClick.Model;

namespace WordClickAndroid
{
    public class SettingsView : LinearLayout
    {
        /// <summary>
        /// Set on the first change to Visible so the controls are built only once; nothing in this
        /// class clears it.
        /// </summary>
        bool initializedM;

        WebView helpViewM;
        WebView licenceViewM;

        WcBaseActivity wcBaseActivityM;

        WordClick.Model.WordClick wordClickM;
        WordClick.Model.Settings settingsM;

        Spinner spinStartLevelM;
        Spinner spinDictionaryM;
        Spinner spinOpponentM;
        MyTextAdapter spinOpponentAdapterM;
        Button btnRefreshOpponentsM;
        Spinner spinMultiFinishScoreM;
        MyTextAdapter spinMultiFinishScoreAdapterM;
        /// <summary>
        /// Keeps at most one background opponent refresh pending; set before the work item is
        /// queued and cleared in the callback posted back to the UI thread.
        /// </summary>
        volatile bool isUpdatingSpinOpponent = false;

        public WebView helpView { get { return helpViewM; } }
        public WebView licenceView { get { return licenceViewM; } }

        /// <summary>
        /// Used when the view is inflated from a layout; the context must be a WcBaseActivity, or
        /// the cast throws InvalidCastException.
        /// </summary>
        public SettingsView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize((WcBaseActivity)context);
        }

        /// <summary>
        /// Undoes createHelpView: takes the help WebView out of the parent, puts the game back into
        /// the setup state and shows the settings again. The null field lets createHelpView build a
        /// new one next time.
        /// </summary>
        public void deleteHelpView()
        {
            ((ViewGroup)this.Parent).RemoveView(helpViewM);
            wordClickM.changeToStateSetup();
            helpViewM = null;
            this.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Appends each label next to its spinner, with the refresh button going in with the
        /// opponent controls. The spinner and button fields stay null until
        /// OnWindowVisibilityChanged has run, so an earlier call adds null entries.
        /// </summary>
        public void getCtrls(List<Spinner> spinners, List<Button> btns, List<TextView> textViews)
        {
            textViews.Add((TextView)this.FindViewById(Resource.Id.lblDictSpinner));
            spinners.Add(spinDictionaryM);
            textViews.Add((TextView)this.FindViewById(Resource.Id.lblSpinStartLevel));
            spinners.Add(spinStartLevelM);
            textViews.Add((TextView)this.FindViewById(Resource.Id.twOpponent));
            spinners.Add(spinOpponentM);
            btns.Add(btnRefreshOpponentsM);
            textViews.Add((TextView)this.FindViewById(Resource.Id.twFinishScore));
            spinners.Add(spinMultiFinishScoreM);
        }

        public void resizeCtrls()
        {
            List<Spinner> spinners = new List<Spinner>();
            List<TextView> textViews = new List<TextView>();
            List<Button> btns = new List<Button>();

            // The parent must be a MainView. It gets these lists, with null passed for its other
            // two control lists.
            getCtrls(spinners, btns, textViews);
            ((MainView)this.Parent).resizeCtrls(spinners, null, textViews, btns, null);
            this.Invalidate();
        }

        public void showCtrls(bool show)
        {
            List<Spinner> spinners = new List<Spinner>();
            List<TextView> textViews = new List<TextView>();
            List<Button> btns = new List<Button>();

            getCtrls(spinners, btns, textViews);

            // Invisible, not Gone, so the hidden controls keep their place in the layout.
            spinners.ForEach(x => x.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
            btns.ForEach(x => x.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
            textViews.ForEach(x => x.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
        }

        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);
            // Setup runs only on the first change to Visible. Every later change only reaches the
            // base call.
            if ((visibility == ViewStates.Visible) && !initializedM)
            {
                wordClickM.changeToStateSetup(); 
                initializedM = true;
                Rectangle r = new Rectangle(0, 0, this.Width, this.Height);
                // Row height for the adapters. For example, a 100-pixel button gives 47, not 48,
                // because the float 0.48f is slightly below 0.48 and the cast truncates.
                double sizeFactor = 0.48f;

                int h = (int)(sizeFactor * (wordClickM.getBtnRect(r, 0).Height));

                /////////// Dictionary spinner /////////
                spinDictionaryM = FindViewById<Spinner>(Resource.Id.dictSpinner);

                MyTextAdapter dictAdapter = new MyTextAdapter(wcBaseActivityM,
                    Dictionary.s_getDictionaryNames().ToList<string>(), h);
                spinDictionaryM.Adapter = dictAdapter;
                // FindIndex returns -1 when the stored name is not in the list, and Math.Max turns
                // that into 0, so the first dictionary is selected.
                int dictionaryIndex = Math.Max(0, Array.FindIndex<string>(Dictionary.s_getDictionaryNames(), s => s == settingsM.dictionaryName));

                spinDictionaryM.SetSelection(dictionaryIndex);



                /////////// Start level spinner /////////
                var startLevels = new[]
                {
                    new {index=0,val=WordClick.Model.WordClick.StartLevel.Easy, str="Easy"},
                    new {index=1,val=WordClick.Model.WordClick.StartLevel.Medium, str="Medium"},
                    new {index=2,val=WordClick.Model.WordClick.StartLevel.Hard, str="Hard"},
                };

                spinStartLevelM = FindViewById<Spinner>(Resource.Id.spinStartLevel);
                MyTextAdapter spinStartLevelAdapter = new MyTextAdapter(wcBaseActivityM, startLevels.Select(x => x.str).ToList<string>(), h);
                spinStartLevelM.Adapter = spinStartLevelAdapter;
                // Single throws InvalidOperationException if the stored start level is not one of
                // the three rows of the table.
                spinStartLevelM.SetSelection(startLevels.Where(x => x.val == settingsM.startLevel).Single().index);

                // Gone, so the duel label and button take no space.
                FindViewById(Resource.Id.lblDuel).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.btnDuel).Visibility = ViewStates.Gone;

                spinMultiFinishScoreM = FindViewById<Spinner>(Resource.Id.spinMultiFinishScore);
                // The finish-score spinner and the opponent label, spinner and refresh button are
                // enabled only for the online game type.
                spinMultiFinishScoreM.Enabled = wordClickM.gameType == WordClick.Model.WordClick.GameType.Online;

                List<string> multiFinishScoreTexts = new List<string>();

                int[] multiFinishScoreChoices = settingsM.getMultiFinishScoreChoices();

                // If the saved finish score is not one of the choices, multiFinishScoreIndex stays 0
                // and the first choice is used.
                int multiFinishScoreIndex = 0;
                // Example: choices {10, 20, 30} with a stored 20 give texts "10", "20", "30" and
                // index 1.
                for (int j = 0; j < multiFinishScoreChoices.Length; j++)
                {
                    multiFinishScoreTexts.Add(multiFinishScoreChoices[j].ToString());
                    if (settingsM.multiFinishScore == multiFinishScoreChoices[j])
                    {
                        multiFinishScoreIndex = j;
                    }
                }
                spinMultiFinishScoreAdapterM = new MyTextAdapter(wcBaseActivityM, multiFinishScoreTexts, h);

                spinMultiFinishScoreM.Adapter = spinMultiFinishScoreAdapterM;
                spinMultiFinishScoreM.SetSelection(multiFinishScoreIndex);
                spinOpponentM = FindViewById<Spinner>(Resource.Id.spinOpponent);
                FindViewById<TextView>(Resource.Id.twOpponent).Enabled = wordClickM.gameType == WordClick.Model.WordClick.GameType.Online;
                FindViewById<TextView>(Resource.Id.twFinishScore).Enabled = 
                wordClickM.gameType == WordClick.Model.WordClick.GameType.Online;
                spinOpponentM.Enabled = wordClickM.gameType == WordClick.Model.WordClick.GameType.Online;

                // Starts empty, so the first populateSpinOpponentsAsync call fills it
                // synchronously.
                spinOpponentAdapterM = new MyTextAdapter(wcBaseActivityM, new List<string>(), 1);
                spinOpponentM.Adapter = spinOpponentAdapterM;

                btnRefreshOpponentsM = FindViewById<Button>(Resource.Id.btnRefreshOpponents);
                btnRefreshOpponentsM.Enabled = wordClickM.gameType == WordClick.Model.WordClick.GameType.Online;
                // Clicks made while a refresh is pending change nothing once the list is filled,
                // because the flag blocks a second work item.
                btnRefreshOpponentsM.Click += delegate(object o, EventArgs e)
                {
                    populateSpinOpponentsAsync();
                };

                // The finish score is editable only for online games, and only when the selected
                // opponent is not the "--MYSELF--" entry. The controls are resized again after
                // each selection.
                spinOpponentM.ItemSelected += delegate(object o, AdapterView.ItemSelectedEventArgs e)
                {
                    FindViewById<TextView>(Resource.Id.twFinishScore).Enabled
                        = spinMultiFinishScoreM.Enabled
                        = wordClickM.gameType == WordClick.Model.WordClick.GameType.Online
                        && getSpinnerMyTextAdapterSelectedText(spinOpponentM) != "--MYSELF--";
                    resizeCtrls();
                };

                // The same rule is applied once now, because ItemSelected has not fired yet.
                FindViewById<TextView>(Resource.Id.twFinishScore).Enabled
                        = spinMultiFinishScoreM.Enabled
                        = wordClickM.gameType == WordClick.Model.WordClick.GameType.Online
                        && getSpinnerMyTextAdapterSelectedText(spinOpponentM) != "--MYSELF--";

                resizeCtrls();
                populateSpinOpponentsAsync();

                // Controls are shown only when msgBoxMgr.wcMsgBoxes is empty. Sizes are then
                // recomputed.
                showCtrls(wordClickM.msgBoxMgr.wcMsgBoxes.Count == 0);
                resizeCtrls();
            }
        }

        /// <summary>
        /// Runs from the constructor. It takes the game model and settings from the activity and
        /// puts the game into the setup state before any control is looked up.
        /// </summary>
        void Initialize(WcBaseActivity wcBaseActivity)
        {
            wcBaseActivityM = wcBaseActivity;
            wordClickM = wcBaseActivity.wordClick;

            settingsM = wcBaseActivity.settings;
            wordClickM.changeToStateSetup();
        }

        /// <summary>
        /// Works in two stages. An empty adapter is first filled from getAvailableOpponents(true)
        /// on the calling thread, and row 0 is selected so the spinner has a selection at once.
        /// Then, for online games with no refresh pending, getAvailableOpponents(false) runs on a
        /// thread-pool thread.
        /// </summary>
        void populateSpinOpponentsAsync()
        {
            if (spinOpponentAdapterM.Count == 0)
            {
                spinOpponentAdapterM.setStrings(wordClickM.getAvailableOpponents(true).ToList<string>());
                spinOpponentM.SetSelection(0);
            }

            if (wordClickM.gameType == WordClick.Model.WordClick.GameType.Online && !isUpdatingSpinOpponent)
            {
                isUpdatingSpinOpponent = true;
                btnRefreshOpponentsM.Text = "Refreshing...";

                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    var availableOpponents = wordClickM.getAvailableOpponents(false);
                    // Android views may be changed only on the UI thread, so the new list is
                    // applied through Post.
                    this.Post(() =>
                    {
                        int j = 0;
                        spinOpponentAdapterM.Clear();
                        foreach (string str in availableOpponents)
                        {
                            spinOpponentAdapterM.Add(str);
                            // Selects the row matching the stored opponent. If several rows match,
                            // the last one wins.
                            if (str == settingsM.opponentName)
                            {
                                spinOpponentM.SetSelection(j);
                            }
                            j++;
                        }

                        // When no row matched and nothing is selected, row 0 is selected.
                        if (spinOpponentM.SelectedItemPosition == -1)
                        {
                            spinOpponentM.SetSelection(0);
                        }

                        btnRefreshOpponentsM.Text = "Refresh opponents";
                        isUpdatingSpinOpponent = false;
                    });
                });
            }
        }

        ViewGroup getParentAsViewGroup()
        {
            return (ViewGroup)this.Parent;
        }

        /// <summary>
        /// Does nothing while a help view exists. It creates a WebView with JavaScript and a
        /// MyWebViewClient, sized to fill the parent below the view with id
        /// WcBaseActivity.AdViewId, and loads the whole GameHelp.htm asset into it.
        /// </summary>
        public void createHelpView()
        {
            if (helpViewM == null)
            {
                helpViewM = new WebView(wcBaseActivityM);
                helpViewM.Settings.JavaScriptEnabled = true;
                helpViewM.SetWebViewClient(new MyWebViewClient(wcBaseActivityM));

                RelativeLayout.LayoutParams rl1lp = new RelativeLayout.LayoutParams(
                    LayoutParams.FillParent,
                    LayoutParams.FillParent);
                // RelativeLayout parameters, so the parent is expected to be a RelativeLayout for
                // the Below rule to apply.
                rl1lp.AddRule(LayoutRules.Below, WcBaseActivity.AdViewId);

                string str = null;
                using (StreamReader sr = new StreamReader(this.Context.Assets.Open("GameHelp.htm")))
                {
                    str = sr.ReadToEnd();
                }

                helpViewM.SetBackgroundColor(global::Android.Graphics.Color.Transparent);

                // Inserted as child 0, then BringToFront moves it to the end of the child order so
                // it is drawn above the hidden settings view.
                getParentAsViewGroup().AddView(helpViewM, 0, rl1lp);

                this.Visibility = ViewStates.Invisible;
                helpViewM.BringToFront();
                helpViewM.LoadData(str, "text/html", "utf-8");
            }
        }

        /// <summary>
        /// The spinner's adapter must be a MyTextAdapter. The text comes from the currently
        /// selected position.
        /// </summary>
        string getSpinnerMyTextAdapterSelectedText(Spinner spinner)
        {
            return ((MyTextAdapter)spinner.Adapter).getItemText(spinner.SelectedItemPosition);
        }

        /// <summary>
        /// Reads the three selections. int.Parse gets texts built by ToString from the settings'
        /// integer choices.
        /// </summary>
        public void onPlayButtonClicked(Object o, EventArgs e)
        {
            string dictionaryName = getSpinnerMyTextAdapterSelectedText(spinDictionaryM);
            // The position is cast straight to the enum. This only works while the spinner rows
            // keep the order of the startLevels table (0, 1, 2).
            WordClick.Model.WordClick.StartLevel startLevelE = (WordClick.Model.WordClick.StartLevel)
                spinStartLevelM.SelectedItemPosition;

            string opponentName = getSpinnerMyTextAdapterSelectedText(spinOpponentM);

            // The finish score is read from its spinner while that is enabled; otherwise it and the
            // push flag are saved with their stored values.
            settingsM.setValues(opponentName, dictionaryName, startLevelE, spinMultiFinishScoreM.Enabled
                ? int.Parse(getSpinnerMyTextAdapterSelectedText(spinMultiFinishScoreM)) : settingsM.multiFinishScore, settingsM.pushDisabled);

            // Online games log on in a work item. Only when logonAndStartMsgHandler returns true
            // are the state change and removal of this view posted to the UI thread. Otherwise the
            // settings screen stays.
            if (wordClickM.gameType == WordClick.Model.WordClick.GameType.Online)
            {
                // Captured before queuing because Post has to be called on an attached view.
                MainView mainView = (MainView)this.Parent;

                ThreadPool.QueueUserWorkItem(delegate(object x)
                {
                    if (wordClickM.logonAndStartMsgHandler())
                    {
                        mainView.Post(() =>
                        {
                            wordClickM.changeToStateRunning();
                            ((MainView)this.Parent).deleteSettingsView();
                        });
                    }
                });
            }
            else
            {
                // Offline games switch to running at once, on the UI thread.
                wordClickM.changeToStateRunning();
                ((MainView)this.Parent).deleteSettingsView();
            }
        }
    }
}
