/*
 * A duel settings panel inside a MainView, holding a finish-score spinner, an opponent-name box
 * that suggests names from the server, a share-link button and a duel-enabled button. The
 * constructor only caches the activity's game and settings objects. The controls are looked up and
 * wired the first time the window becomes visible, when the view's size is known and can set the
 * spinner font. getCtrls gathers the controls in a fixed order, so resizeCtrls and showCtrls can
 * hand them to the parent or toggle them together.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.Content;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Net;

using TextAlignment = System.Drawing.StringAlignment;
using WordClick.Model;

namespace WordClickAndroid
{
    public class DuelView : LinearLayout
    {
        /// <summary>
        /// Set on the first visible window change, so the controls are set up only once.
        /// </summary>
        bool initializedM;
        WcBaseActivity wcBaseActivityM;
        WordClick.Model.WordClick wordClickM;
        Settings settingsM;
        Spinner spinMultiFinishScoreM;
        MyTextAdapter spinMultiFinishScoreAdapterM;
        AutoCompleteTextView opponentsAutocompleteM;
        ArrayAdapter<string> autocompleteArrayAdapterM;
        MyTextWatcher autocompleteTextWhatcherM;
        Button btnShareLinkM;
        Button btnDuelEnabledM;
        public DuelView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // The hosting context must be a WcBaseActivity, or the cast throws.
            Initialize((WcBaseActivity)context);
        }

        /// <summary>
        /// Appends to the caller's lists in a fixed order. The spinner and both buttons come from
        /// fields that stay null until the first visible window change, so calls before that add
        /// null entries.
        /// </summary>
        public void getCtrls(List<Spinner> spinners, List<TextView> textViews, List<Button> btns, List<AutoCompleteTextView> autocompleteViews)
        {
            textViews.Add(FindViewById<TextView>(Resource.Id.lDuelMultiFinishScore));
            autocompleteViews.Add(FindViewById<AutoCompleteTextView>(Resource.Id.autocompleteDuelOpponentName));
            textViews.Add(FindViewById<TextView>(Resource.Id.lDuelOpponentName));
            spinners.Add(spinMultiFinishScoreM);
            textViews.Add(FindViewById<TextView>(Resource.Id.textDuelShareLink));
            btns.Add(btnShareLinkM);
            textViews.Add(FindViewById<TextView>(Resource.Id.lDuelEnabled));
            btns.Add(btnDuelEnabledM);
        }
        public void resizeCtrls()
        {
            List<Spinner> spinners = new List<Spinner>();
            List<TextView> textViews = new List<TextView>();
            List<Button> btns = new List<Button>();
            List<AutoCompleteTextView> autocompleteViews = new List<AutoCompleteTextView>();
            // Fills fresh lists, then hands them to the parent, which must be a MainView and does
            // the sizing.
            getCtrls(spinners, textViews, btns, autocompleteViews);
            ((MainView)Parent).resizeCtrls(spinners, null, textViews, btns, autocompleteViews);
            Invalidate();
        }
        public void showCtrls(bool show)
        {
            List<Spinner> spinners = new List<Spinner>();
            List<TextView> textViews = new List<TextView>();
            List<Button> btns = new List<Button>();
            List<AutoCompleteTextView> autocompleteViews = new List<AutoCompleteTextView>();
            getCtrls(spinners, textViews, btns, autocompleteViews);
            // Uses Invisible rather than Gone, so hidden controls keep their layout space.
            spinners.ForEach(x => x.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
            textViews.ForEach(x => x.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
            btns.ForEach(x => x.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
            autocompleteViews.ForEach(x => x.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
        }
        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);
            if (visibility == ViewStates.Visible && !initializedM)
            {
                initializedM = true;
                spinMultiFinishScoreM = FindViewById<Spinner>(Resource.Id.spinDuelMultiFinishScore);
                opponentsAutocompleteM = FindViewById<AutoCompleteTextView>(Resource.Id.autocompleteDuelOpponentName);
                
                // The view's own size, known once it is visible, is the base for the spinner font
                // size.
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, Width, Height);
                const float sizeFactor = 0.48f;
                var btnRect = wordClickM.getBtnRect(rect, 0);
                // The font size is 48% of the first button rectangle's height, truncated: a height
                // of 55 gives 26.
                int spinnerFontSize = (int)((double)sizeFactor * btnRect.Height);

                // Opponents autocomplete
                var emptyArray = new string[0];
                // The suggestion list starts empty and is refilled by MyTextWatcher from server
                // replies.
                autocompleteArrayAdapterM = new ArrayAdapter<string>(wcBaseActivityM, Android.Resource.Layout.SimpleDropDownItem1Line, emptyArray);
                autocompleteArrayAdapterM.NotifyDataSetChanged();
                // With notify-on-change set, each Clear and Add in the watcher refreshes the
                // dropdown.
                autocompleteArrayAdapterM.SetNotifyOnChange(true);
                opponentsAutocompleteM.Adapter = autocompleteArrayAdapterM;
                // The saved opponent name is filled in before the watcher is attached, so it does
                // not start a server lookup.
                opponentsAutocompleteM.Text = settingsM.opponentName;
                autocompleteTextWhatcherM = new MyTextWatcher();
                autocompleteTextWhatcherM.duelViewM = this;
                opponentsAutocompleteM.AddTextChangedListener(autocompleteTextWhatcherM);

                // Multifinish
                List<string> multiFinishScoreTexts = new List<string>();
                int[] multiFinishScoreChoices = settingsM.getMultiFinishScoreChoices();
                int defaultMfSel = -1;
                // Finds the position of the saved finish score: with choices 100, 200 and 300 and
                // a saved 200, it is 1. No match leaves -1, and the spinner falls back to the
                // first entry.
                for (int i = 0; i < multiFinishScoreChoices.Length; i++)
                {
                    multiFinishScoreTexts.Add(multiFinishScoreChoices[i].ToString());
                    if (settingsM.multiFinishScore == multiFinishScoreChoices[i])
                        defaultMfSel = i;
                }
                spinMultiFinishScoreAdapterM = new MyTextAdapter(wcBaseActivityM, multiFinishScoreTexts, spinnerFontSize);
                spinMultiFinishScoreM.Adapter = spinMultiFinishScoreAdapterM;
                spinMultiFinishScoreM.SetSelection(defaultMfSel != -1 ? defaultMfSel : 0);
                // The score can be changed only in online games.
                spinMultiFinishScoreM.Enabled = (wordClickM.gameType == WordClick.Model.WordClick.GameType.Online);

                btnShareLinkM = FindViewById<Button>(Resource.Id.btnDuelShareLink);
                btnShareLinkM.Click += onButtonSendMessage;
                btnDuelEnabledM = FindViewById<Button>(Resource.Id.btnDuelEnabled);
                btnDuelEnabledM.Click += onButtonDuelEnabled;

                resizeCtrls();
                // The controls start visible only when no message boxes are open.
                showCtrls(wordClickM.msgBoxMgr.wcMsgBoxes.Count == 0);
            }
        }
        void Initialize(WcBaseActivity wcBaseActivity)
        {
            wcBaseActivityM = wcBaseActivity;
            wordClickM = wcBaseActivity.wordClick;
            settingsM = wcBaseActivity.settings;
        }

        ViewGroup getParentAsViewGroup()
        {
            return (ViewGroup)Parent;
        }

        /// <summary>
        /// Assumes the spinner's adapter is a MyTextAdapter; the cast throws otherwise.
        /// </summary>
        string getSpinnerMyTextAdapterSelectedText(Spinner spinner)
        {
            return ((MyTextAdapter)spinner.Adapter).getItemText(spinner.SelectedItemPosition);
        }

        public void onButtonInvite(object o, EventArgs e)
        {
            string opponentName = opponentsAutocompleteM.Text.ToString();
            int multiFinishScore=200;
            // The score comes from parsing the selected spinner text.
            int.TryParse(getSpinnerMyTextAdapterSelectedText(spinMultiFinishScoreM), out multiFinishScore);
            // Stores the new opponent and score, passing the other settings through unchanged.
            settingsM.setValues(opponentName, settingsM.dictionaryName, settingsM.startLevel, multiFinishScore, settingsM.pushDisabled);
        }

        void onButtonSendMessage(object o, EventArgs e)
        {
            string subject = "Get WordCliq";
            // The message names the current username as the inviter.
            string content = string.Format("Player: {0} wants you\r\nto try the word game WordCliq.\r\n"
                                                     + "Find installation links at:\r\n"
                                                     + "http://wordgame.example\r\n", settingsM.username);
            wcBaseActivityM.showShareDialog(subject, content);
            
        }

        void onButtonDuelEnabled(object o, EventArgs e)
        {
            btnDuelEnabledM.Text = "Please wait...";
            // The work item only posts back, so getBtnDuelEnabledStr runs on the UI thread, and
            // the label changes only after the queued item has run.
            ThreadPool.QueueUserWorkItem(x =>
                {
                    Post(() =>
                        {
                            btnDuelEnabledM.Text = wordClickM.getBtnDuelEnabledStr();
                        });
                });
        }

        /// <summary>
        /// Extends Java.Lang.Object so the managed class can implement the Java ITextWatcher
        /// interface.
        /// </summary>
        class MyTextWatcher : Java.Lang.Object, Android.Text.ITextWatcher
        {
            /// <summary>
            /// Must be set before any text change arrives, because OnTextChanged dereferences it.
            /// </summary>
            public DuelView duelViewM;
            public void AfterTextChanged(Android.Text.IEditable s)
            {
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence chars, int start, int count, int after)
            {
            }

            public void OnTextChanged(Java.Lang.ICharSequence chars, int start, int before, int count)
            {
                AutoCompleteTextView view = duelViewM.opponentsAutocompleteM;
                // Only three or more characters trigger a lookup. Each further change starts
                // another request, and replies can finish in any order.
                if (view.Text.Length > 2)
                {

                    WcWebClient wc = new WcWebClient();
                    wc.DownloadStringCompleted += (object sender, System.Net.DownloadStringCompletedEventArgs dce) =>
                    {
                        // On a failed request, the previous suggestions stay as they are.
                        if (dce.Error == null)
                        {
                            List<string> names = WordClick.Shared.JsonHelper.JsonDeserialize<List<string>>(dce.Result);
                            // Clearing first replaces the suggestion list rather than extending
                            // it.
                            duelViewM.autocompleteArrayAdapterM.Clear();
                            foreach (string name in names)
                                duelViewM.autocompleteArrayAdapterM.Add(name);
                        }
                    };
                    // The typed text is escaped for the query string, so a space becomes %20.
                    System.Uri uri = new System.Uri(duelViewM.settingsM.serverUri+"Account/GetUsers?nameContains=" + System.Uri.EscapeDataString(view.Text));
                    wc.DownloadStringAsync(uri);
                }
            }
        }
    }
}
