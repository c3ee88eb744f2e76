using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;

namespace WordClick.Model
{
    public class WordClick : IDisposable
    {
        /// <summary>
        /// Compared with onlineGameM.id in the REMOTE_GAME_SETUP handshake. Only once the game
        /// carries another id does the inviter side show its waiting text or, against --MYSELF--,
        /// start at once.
        /// </summary>
        private const int NO_ID = -1;

        /// <summary>
        /// Raised from the tap handler of the rating message box shown in changeToStateIdle. It is
        /// invoked without a null check, so a handler must be attached whenever that box can
        /// appear.
        /// </summary>
        public delegate void OnRateGame();
        public event OnRateGame onRateGameSubmitterM;

        public String versionStr { get { return versionStrM; } }

        /// <summary>
        /// Game states. An offline game normally goes STARTUP, SETUP_GAME_LOGON, SETUP_GAME, then
        /// RUNNING, which alternates with RUNNING_LEVEL_FINISHED and RUNNING_PAUSED until FINISHED,
        /// whose box calls changeToStateIdle. Online games pass through REMOTE_GAME_SETUP and
        /// ONLINE_GAME_PRE_RUNNING on their way from SETUP_GAME to RUNNING. CANCELED and ERROR can
        /// be entered from many states, and their boxes also call changeToStateIdle when tapped.
        /// </summary>
        public enum State
        {
            STARTUP,
            IDLE, IDLE_LOGON_STARTED, SETUP_GAME_LOGON, SETUP_GAME, SETUP_GAME_HELP, SETUP_GAME_REGISTER,
            SETUP_GAME_LOADING_DICT,
            SETUP_GAME_LOADING_DICT_FINISHED,
            REMOTE_GAME_SETUP,
            ONLINE_GAME_PRE_RUNNING,
            RUNNING,
            RUNNING_LEVEL_FINISHED,
            RUNNING_PAUSED,
            FINISHED,
            CANCELED,
            ERROR,

            IDLE_CHECKING_HIGH_SCORE,
        }
        public State state { get { return stateM; } }

        /// <summary>
        /// Converted to the internal level counter by initializeLevelFromStartLevel: Easy starts at
        /// -1, Hard at 10, and Medium and Items at 1. The counter sets both the row interval and
        /// the minimum word length.
        /// </summary>
        public enum StartLevel
        {
            Easy,
            Medium,
            Hard,
            Items,
        }

        public event BtnClickedSubmitter btnClickedSubmitterM;
        /// <summary>
        /// Raised by onTouch and onKeyUp for setup-screen buttons so the host can carry out logon,
        /// play, help or registration. Both callers invoke it without a null check, so a handler
        /// must be attached before those screens are shown.
        /// </summary>
        public delegate void BtnClickedSubmitter( BtnType btnType );
        public enum BtnType
        {
            Play,
            Help,
            Logon,
            Register,
            Invite,
        }

        /// <summary>
        /// Invoked only through playSound, and only while settingsM.soundIsOn is true; the host
        /// plays the sound that matches the id.
        /// </summary>
        public event PlaySoundsSubmitter playSoundsSubmitterM;
        /// <summary>
        /// Raised when the first button is touched in FINISHED, with a title and a text holding the
        /// dictionary name, start level, score and server address. This event and
        /// playSoundsSubmitterM are both invoked without a null check.
        /// </summary>
        public event ShowShareDialog showShareDialogSubmitterM;
        public delegate void PlaySoundsSubmitter( SoundIds soundId );
        public delegate void ShowShareDialog(string title, string message);

        public enum SoundIds
        {
            WORD_ID,
            NO_WORD_ID,
            END_SOUND_ID,
            FANFARE_ID,
        }
        private State stateM = State.STARTUP;

        public Bricks bricks { get; private set; }
        /// <summary>
        /// scoreM accumulates over the whole game, while levelScoreM restarts at each level.
        /// scoreOpponentM is filled from the online game. highScoreM starts from settings, and
        /// prevHighScoreM keeps the record from before the current game so a new record can be
        /// shown next to the old one.
        /// </summary>
        private int scoreM = 0;
        private int scoreOpponentM = 0;
        private int highScoreM = 0;
        private int prevHighScoreM = 0;
        private int levelM = 1;
        private int levelScoreM = 0;

        /// <summary>
        /// Cleared when Play or Logon is pressed, which makes onTouch ignore further presses of
        /// either setup button and changes the first button's label to "Logon in progress...".
        /// changeToStateRunning and logonAndStartMsgHandler set it back to true.
        /// </summary>
        private bool setupGameBtnPlayLogonEnabledM = true;

        /// <summary>
        /// Reference time for updateRemainingSeconds, which subtracts the time elapsed since this
        /// moment from remainingSecondsM and then moves it to now. It is also reset whenever
        /// counting starts or resumes, so time spent outside RUNNING is not charged to the level.
        /// </summary>
        private DateTime lastStateRunningTimeM = DateTime.Now;
        private double remainingSecondsM = LEVEL_SECONDS;
        /// <summary>
        /// A paused game can be resumed only after this many seconds. MAX_INACTIVITY_SECS is six
        /// times it: after 180 seconds without a touch or an opponent selection, onTimer cancels a
        /// running game.
        /// </summary>
        private const double MIN_PAUSE_SECS = 30;
        private DateTime pauseTimeM = new DateTime(0);
        public const double LEVEL_SECONDS = 60;
        private const double MAX_INACTIVITY_SECS = MIN_PAUSE_SECS * 6;
        private DateTime lastActivityTimeM = new DateTime(0);
        /// <summary>
        /// Base number of seconds between row advances at level 1; getLevelAdvanceInterval
        /// lengthens or shortens it by level and game type.
        /// </summary>
        private const double LEVEL_1_ADVANCE_INTERVAL = 7.0;

        /// <summary>
        /// Value of remainingSecondsM at which the next rows are due. Both start at LEVEL_SECONDS,
        /// so the first advance of a level happens on the first tick. After each advance,
        /// addOneOrTwoBrickRows sets it one interval below the current remaining time. Example at
        /// level 1: rows come at 60 s remaining, then at about 53 s, then at about 46 s.
        /// </summary>
        private double nextAdvanceSecsM = LEVEL_SECONDS;
        
        private DateTime creationTimeM = DateTime.Now;
        private DateTime finishTimeM = new DateTime(0);

        private DateTime levelFinishedTimeM = new DateTime(0);
        /// <summary>
        /// Seconds that onTimer keeps the level-finished box up, counting down in its text, before
        /// it continues to the next level on its own.
        /// </summary>
        private int LEVEL_FINISHED_WAIT_TIME = 5;

        private const int WELCOME_TIME = 2;
        private const int FINISH_MESSAGE_DURATION = 5; //secs

        private string versionStrM = "";

        /// <summary>
        /// Owned by this object and disposed in Dispose. It starts empty and is loaded by name in
        /// changeToStateRunning.
        /// </summary>
        private Dictionary dictionaryM;
        private Image backgroundImageM;
        /// <summary>
        /// Animation frames drawn after a game that matches or beats the high score. They are
        /// assigned from outside, and every frame is disposed in Dispose.
        /// </summary>
        public Image[] highScoreImagesM;
        public Image soundOnImage { get; set; }
        public Image soundOffImage { get; set; }   
        public Image gamePauseImage { get; set; }
        /// <summary>
        /// Assigning a new image disposes the one it replaces. The object therefore owns every
        /// image set here, and a caller must not keep using a replaced image. After Dispose the
        /// getter returns null.
        /// </summary>
        public Image gamePlayImage { get { return gamePlayImageM; } 
            set 
            {
                if( gamePlayImageM != null )
                    gamePlayImageM.Dispose();
                gamePlayImageM = value; 
            } 
        }
        private Image gamePlayImageM = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

        /// <summary>
        /// Holds the text shown on the second button row during play. It is updated with the score
        /// and each taken word, and onTimer advances it on every tick.
        /// </summary>
        private StatusMessage statusMessageM = new StatusMessage();

        private WebTalker webTalkerM;
        public WebTalker webTalker { get { return webTalkerM; } }

        /// <summary>
        /// Handshake flags for REMOTE_GAME_SETUP, reset by invite. myselfHasAcceptedM records that
        /// this side has accepted or shown its waiting text; opponentHasAcceptedM records that the
        /// other side's acceptance was seen. Because they are volatile, a write made on one thread
        /// is seen by reads on another.
        /// </summary>
        private volatile bool myselfHasAcceptedM = false;
        private volatile bool opponentHasAcceptedM = false;
        /// <summary>
        /// Owns every message box. Boxes are shown through it, drawn at the end of render, and
        /// receive each touch before the state logic in onTouch.
        /// </summary>
        private WcMsgBoxMgr msgBoxMgrM = new WcMsgBoxMgr();
        public WcMsgBoxMgr msgBoxMgr { get { return msgBoxMgrM; } }
        /// <summary>
        /// Words already scored in the current level, used as a set; the bool values are never
        /// read. changeToStateRunning clears it, so a word may be scored again in a later level.
        /// </summary>
        private Dictionary<string, bool> usedWordsM = new Dictionary<String, bool>();

        /// <summary>
        /// Created once in the constructor and reused for every online match. invite resets it with
        /// the current settings before each invitation.
        /// </summary>
        private Game onlineGameM;
        private Settings settingsM;

        private DemoMgr demoMgrM = new DemoMgr();
        public const int CONTROL_ROWS = 2;

        public enum GameType
        {
            Offline,
            Online,
        }
        /// <summary>
        /// Set only when leaving STARTUP, through changeToStateSetupGameLogon or a Space or Enter
        /// key in onKeyUp. It is kept for replays started from IDLE.
        /// </summary>
        private GameType gameTypeM;
        public GameType gameType { get { return gameTypeM; } }

        /////////////
        ///Rendering
        /////////////

        private Bitmap cachedBgM = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        /// <summary>
        /// cachedBgM holds the scaled background plus the buttons, version text and word list
        /// painted onto it, and render copies it to the screen each frame. cleanCachedBgM is the
        /// same scaled background with nothing painted on; it is used to erase a region of
        /// cachedBgM before that region is redrawn. Both are recreated when the scene size changes.
        /// </summary>
        private Bitmap cleanCachedBgM = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        /// <summary>
        /// Starts as an empty size, so the first renderBg call always builds both caches.
        /// </summary>
        private Size prevBgSceneSizeM;
        private Rectangle prevBgSceneRectM = new Rectangle( 0, 0, 1, 1 );

        private const int MAX_CHARS_PER_MESSAGE_ROW = 20;

        /// <summary>
        /// Capacity of the word-score ring buffer, and also the number of text rows the list area
        /// is divided into.
        /// </summary>
        private const int WORD_SCORE_WORD_COUNT = 25;
        /// <summary>
        /// One line of the word-score list: a scored word, a rejected attempt, the column header,
        /// or a level separator.
        /// </summary>
        public class WordScoreItem
        {
            public enum Type
            {
                HEADER,
                WORD,
                WORD_X2,
                LEVEL,
                WORD_WRONG,
                WORD_USED,
                WORD_SHORT,
            }
            private string word { get; set;}
            private int score { get; set; }
            private Type type { get; set; }
            private DateTime dateTime { get; set; }

            /// <summary>
            /// The word is stored in upper case. The header and separator items pass an empty
            /// string.
            /// </summary>
            public WordScoreItem(string word, int score, Type type, DateTime time)
            {
                this.word = word.ToUpper();
                this.score = score;
                this.type = type;
                this.dateTime = time;
            }
            /// <summary>
            /// Draws the word in the left half of renderRect and the score text in the right half,
            /// in rows font.Size high. Rejected words are drawn in red and show a reason instead of
            /// a score. A LEVEL item draws only a thin gray horizontal line across the middle of
            /// its row.
            /// </summary>
            public void render(Graphics gr, RectangleF renderRect, Font font)
            {
                int halfWidth = (int)renderRect.Width / 2;

                if (type == Type.WORD || type == Type.WORD_X2 || type == Type.WORD_USED ||
                    type == Type.WORD_WRONG ||
                    type == Type.HEADER || type == Type.WORD_SHORT)
                {
                    var strLeft = type == Type.HEADER ? "Word" : word;
                    var rect = new RectangleF(renderRect.Left, renderRect.Top, halfWidth, font.Size);
                    gr.DrawString(strLeft, font, (type == Type.WORD || type == Type.WORD_X2 || type == Type.HEADER ? SystemBrushes.WindowText : Brushes.Red), rect);
                    string str = "";
                    switch (type)
                    {
                        case Type.HEADER:
                            str = "Score";
                            break;
                        case Type.WORD_USED:
                            str = "0 (used)";
                            break;
                        case Type.WORD_SHORT:
                            str = "0 (to short)";
                            break;
                        case Type.WORD_WRONG:
                            str = "0 (not approved)";
                            break;

                        default:
                            // WORD and WORD_X2 show the stored score, with " (x2)" appended for
                            // WORD_X2.
                            str = score.ToString() + ((type == Type.WORD_X2) ? " (x2)" : "");
                            break;
                    }
                    var scoreRect = new RectangleF(renderRect.Left + halfWidth, renderRect.Top, halfWidth, font.Size);
                    gr.DrawString(str, font, SystemBrushes.WindowText, scoreRect);
                }
                if (type == Type.LEVEL)
                {
                    // The separator line is one pixel thick and spans both halves.
                    float width = 1.0f;
                    Rectangle rect = new Rectangle((int) renderRect.Left,
                        (int) (renderRect.Top + (renderRect.Height - width) / 2), 2 * halfWidth, (int) width);
                    gr.FillRectangle(Brushes.LightGray, rect);
                }

            }
        }
        /// <summary>
        /// Counts every entry ever logged and is never wrapped. The slot used is lastWordScoreIndex
        /// % WORD_SCORE_WORD_COUNT, and writers increment it before storing, so it always points at
        /// the newest entry. Example: the 27th entry goes to slot 2 and overwrites the 2nd.
        /// </summary>
        private int lastWordScoreIndex = 0;
        private WordScoreItem[] wordScoreItems = new WordScoreItem[WORD_SCORE_WORD_COUNT];

        /// <summary>
        /// Shared by all instances: the header row and the separator below it, drawn at the top of
        /// every word list.
        /// </summary>
        private static WordScoreItem s_wsiHeaderM = new WordScoreItem("", 0, WordScoreItem.Type.HEADER, DateTime.Now);
        private static WordScoreItem s_wsiDelimiterM = new WordScoreItem("", 0, WordScoreItem.Type.LEVEL, DateTime.Now);

        /// <summary>
        /// What renderWordScore drew last. The list is redrawn only when the newest index or the
        /// target rectangle differs from these values.
        /// </summary>
        private int prev_lastWordScoreIndex = 0;
        private RectangleF prev_wordScoreRectM = new RectangleF(0, 0, 0, 0);

        /// <summary>
        /// False means renderVersion still has to draw or erase the version text on cachedBgM. It
        /// is reset on resize and in changeToStateRunning, changeToStateSetup and
        /// changeToStateStartup.
        /// </summary>
        private bool hasRenderedVersionOnCachedBgM = false;
        private RectangleF prevRenderVersionRectM = new RectangleF( 0, 0, 1, 1 );

        /// <summary>
        /// Millisecond totals that renderDebugInfo averages over 100 calls. prevRenderSpanM is
        /// summed there; renderMsecsM is only read and cleared there.
        /// </summary>
        public int prevRenderSpanM = 0;
        public int renderMsecsM = 0;

        private Bitmap[] bmpDbgM = new Bitmap[2];
        private int countDbg = 0;
        DateTime prevRenderTimeM = DateTime.Now;

        /// <summary>
        /// The text currently drawn in cachedStatusMessageBitmapM. A different status text triggers
        /// a rebuild of that bitmap.
        /// </summary>
        private String prevStatusMessageM = "";
        private Bitmap cachedStatusMessageBitmapM = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

        /// <summary>
        /// Phases of the blinking new-record line in updateHighScoreMsg: FIRST before the box has
        /// been up for a second, then HIDE or SHOW.
        /// </summary>
        private  enum HighScoreTextState
        {
            FIRST,
            HIDE,
            SHOW,
        }
        /////////////////////
        // Buttons

        private const int MAX_BUTTONS = 2;

        /// <summary>
        /// Set at each level start so that the first advance of the level adds all three rows;
        /// onTimer clears it after that advance.
        /// </summary>
        private bool addThreeM = false;

        // Buttons
        ///////////////

        private static int winstoreInterval = 30;

        /// <summary>
        /// Builds the long-lived collaborators from settings: a WebTalker with the stored server
        /// and credentials, an empty Dictionary that changeToStateRunning loads by name, and one
        /// Game reused for all online matches. The WebTalker error event and the Game change event
        /// are subscribed here and removed in Dispose. The static StringFormat shared by all button
        /// text is set to center text both ways.
        /// </summary>
        public WordClick(Settings settings, Image backGroundImage)
        {
            bricks = new Bricks();
            versionStrM = "2.0.0.37";

            wordBtnStringFormatM.Alignment = StringAlignment.Center;
            wordBtnStringFormatM.LineAlignment = StringAlignment.Center;

            webTalkerM = new WebTalker( settings.serverUri, settings.username, settings.password );
            webTalkerM.errorSubmitterM += new WebTalker.ErrorSubmitter(webTalker_errorSubscriber);

            settingsM = settings;

            // Both values start from the stored record. As a result, highScoreM exceeds
            // prevHighScoreM only after a new record has been set in changeToStateFinished.
            highScoreM = prevHighScoreM = settings.highScore;

            dictionaryM = new Dictionary();

            backgroundImageM = backGroundImage;

            string client = "free";

            client += ";" + "Android";

            onlineGameM = new Game(settings.username, settings.opponentName, settings.dictionaryName,
                settings.startLevel, webTalkerM, versionStrM, client );
            onlineGameM.gameChangedSubmitter += new Game.GameChangedSubmitter(gameChangedSubscriber);
        }

        /// <summary>
        /// Turns a WebTalker error into the ERROR state. The text is wrapped by appending a line
        /// break after the characters at indices 20, 40 and so on, so the first row holds 21
        /// characters and later rows hold 20. Example: a 45-character message becomes rows of 21,
        /// 20 and 4 characters.
        /// </summary>
        private void webTalker_errorSubscriber(string message)
        {
            lock (this)
            {
                StringBuilder sb = new StringBuilder("Webtalker Error:\r\n");
                for (int i = 0; i < message.Length; i++)
                {
                    sb.Append(message[i]);
                    if (i > 0 && (i % MAX_CHARS_PER_MESSAGE_ROW) == 0)
                        sb.Append("\r\n");
                }
                // Passed as comesFromServer to changeToStateError, which forwards it to the online
                // game's own error state.
                bool showDetails = false;
                changeToStateError(sb.ToString(), showDetails);
            }
        }

        public StatusMessage getStatusMessage()
        {
            return statusMessageM;
        }

        /// <summary>
        /// Maps the chosen start level to levelM, with Medium and Items falling to the default of
        /// 1. Easy's -1 gives 9-second advances, then 0 gives 8 s and 1 gives 7 s as levels finish.
        /// Hard's 10 lands on step 3 of the seven-level cycle, giving 5 s between rows and a
        /// minimum word length of 3.
        /// </summary>
        private void initializeLevelFromStartLevel( StartLevel startLevel )
        {
            levelM = 1;

            switch(startLevel)
            {
                case StartLevel.Easy:
                    levelM = 0 - 1;
                    break;
                case StartLevel.Hard:
                    levelM = 10;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// From SETUP_GAME, passes through SETUP_GAME_LOADING_DICT straight to
        /// SETUP_GAME_LOADING_DICT_FINISHED in one call. The next onTimer tick sees the finished
        /// state, restores SETUP_GAME and calls changeToStateRunning, which loads the dictionary if
        /// its name changed. In any other state the call does nothing.
        /// </summary>
        public void changeToStateSetupLoadingDict()
        {
            if (stateM == State.SETUP_GAME)
            {
                stateM = State.SETUP_GAME_LOADING_DICT;
            
                stateM = State.SETUP_GAME_LOADING_DICT_FINISHED;
            }
        }

        /// <summary>
        /// Starts or continues play from SETUP_GAME, ONLINE_GAME_PRE_RUNNING or
        /// RUNNING_LEVEL_FINISHED; in other states it only re-enables the setup buttons. From
        /// SETUP_GAME it prepares a new game and goes either to RUNNING (offline) or to
        /// REMOTE_GAME_SETUP with an invitation sent, in which case onTimer calls back here through
        /// ONLINE_GAME_PRE_RUNNING once both sides have accepted. From RUNNING_LEVEL_FINISHED it
        /// moves to the next level. Every path that ends in RUNNING resets the level clock and the
        /// row schedule.
        /// </summary>
        public void changeToStateRunning()
        {
            lock (this)
            {
                setupGameBtnPlayLogonEnabledM = true;

                switch (stateM)
                {
                    case State.SETUP_GAME:
                    case State.ONLINE_GAME_PRE_RUNNING:
                    case State.RUNNING_LEVEL_FINISHED:

                        hasRenderedVersionOnCachedBgM = false;
                        // RUNNING_LEVEL_FINISHED -> RUNNING

                        if (stateM == State.SETUP_GAME )
                        {
                            // The dictionary is reloaded only when the selected name differs from
                            // the loaded one, so a replay with the same dictionary keeps it.
                            if (dictionaryM.dictionaryName != settingsM.dictionaryName)
                            {
                                dictionaryM.loadDictionaryIfNeeded(settingsM.dictionaryName);
                            }
                            // Empties the word-score list. lastWordScoreIndex is left as it is,
                            // since slots are reached by modulo anyway.
                            System.Array.Clear( wordScoreItems, 0, wordScoreItems.Length );
                            lastActivityTimeM = DateTime.Now;
                            bricks.clear();
                            initializeLevelFromStartLevel(settingsM.startLevel);
                            scoreM = 0;
                            levelScoreM = 0;
                            scoreOpponentM = 0;

                            if (gameTypeM == GameType.Offline)
                            {
                                stateM = State.RUNNING;
                            }
                            else
                            {
                                stateM = State.REMOTE_GAME_SETUP;
                                invite();
                            }
                        }

                        // These checks test stateM one after another, after the branch above may
                        // have changed it. A SETUP_GAME call that has just set RUNNING therefore
                        // falls into the reset block below in the same call, while
                        // REMOTE_GAME_SETUP matches none of the checks and waits for the
                        // handshake.
                        if (stateM == State.RUNNING_LEVEL_FINISHED)
                        {
                            // Finishing a level raises levelM by one, so the next interval and the
                            // minimum word length come from the new level.
                            ++levelM;
                            levelScoreM = 0;
                            stateM = State.RUNNING;
                        }

                        if (stateM == State.ONLINE_GAME_PRE_RUNNING)
                        {
                            stateM = State.RUNNING;
                        }

                        if( stateM == State.RUNNING )
                        {
                            // MaxValue marks the game as not finished; finishing, canceling and
                            // errors set it to the current time.
                            finishTimeM = DateTime.MaxValue;
                            // In an online game against a real opponent only the inviter clears
                            // the board, after first reporting all remaining bricks as taken; see
                            // clearBricksHelper.
                            clearBricksHelper();
                            lastStateRunningTimeM = DateTime.Now;
                            // Each level lasts LEVEL_SECONDS. Setting nextAdvanceSecsM to the same
                            // value makes onTimer add rows on the first RUNNING tick.
                            remainingSecondsM = LEVEL_SECONDS;
                            nextAdvanceSecsM = LEVEL_SECONDS;
                            usedWordsM.Clear();
                            addThreeM = true;

                            stateM = State.RUNNING;
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// Empties the board at the start of each level. In an online game against a real opponent,
        /// only the inviter acts: it sends every brick as taken together with its score, then
        /// clears its own board. The invitee's bricks are removed when that taken-bricks change
        /// reaches it through gameChangedSubscriber. Offline and --MYSELF-- games simply clear.
        /// </summary>
        private void clearBricksHelper()
        {
           if (gameTypeM == GameType.Online && settingsM.opponentName != "--MYSELF--")
           {
               if (onlineGameM.getMyRole() == Game.Role.Inviter)
               {
                   onlineGameM.sendTakenBricks(bricks.getAllBricks(), scoreM);
                   bricks.clear();
               }
           }
           else
           {
               bricks.clear();
           }
        }

        public const float BTN_TEXT_FRACTION = 0.6f;
        static float SHADE_FRACTION = 0.02f;
        public const float BTN_SHADE_FRACTION = 0.0f;

        /// <summary>
        /// Square area for message boxes. In landscape only the left half is used. The side is 80%
        /// of the shorter dimension, centered horizontally and placed within the upper seven
        /// ninths. Example: a 480x800 scene gives a 384-pixel square at x 48, y 119, because
        /// (int)(622.2 - 384) is 238 and half of that is 119.
        /// </summary>
        private Rectangle getMessageRect(Rectangle sceneRect)
        {
            if (sceneRect.Width > sceneRect.Height) 
            {
                sceneRect = new Rectangle(sceneRect.Left, sceneRect.Top, sceneRect.Width / 2, sceneRect.Height);
            }
            int messageRectSize = (int) (Math.Min( sceneRect.Width, sceneRect.Height ) * 0.8);
            return new Rectangle(sceneRect.Left + (sceneRect.Width - messageRectSize) / 2,
                                  sceneRect.Top + (int)(sceneRect.Height * 7.0 / 9 - messageRectSize) / 2, 
                                  messageRectSize, messageRectSize);
        }

        /// <summary>
        /// Plays the high-score animation along the bottom of the scene (the left half in
        /// landscape), scaled to that area's width. The frame is chosen from the clock, so the
        /// whole sequence runs once every two seconds. Nothing is drawn unless frames have been set
        /// and scoreM still matches or beats highScoreM.
        /// </summary>
        private void renderHighScoreAnimation( Graphics gr, Rectangle sceneRect, System.DateTime now )
        {
            if (sceneRect.Width > sceneRect.Height)
            {
                sceneRect = new Rectangle(0, sceneRect.Top, sceneRect.Width / 2, sceneRect.Height);
            }
            if( highScoreImagesM != null && scoreM >= highScoreM)
            { 
                float scale = 0.0f;
                if (sceneRect.Width < sceneRect.Height)
                {
                    scale = ((float)sceneRect.Width) / highScoreImagesM[0].Width;
                }
                else
                {
                    scale = ((float)sceneRect.Width) / highScoreImagesM[0].Width;
                }

				// Milliseconds into the current two-second period, scaled to a frame index.
				// Example: with 10 frames at an odd second and 500 ms, (1000 + 500) * 10 / 2000
				// gives frame 7.
				int index = ( ( ( now.Second % 2 ) * 1000 + now.Millisecond) * highScoreImagesM.Length / 2000 );
                float originX = 0;
				// Places the image so its bottom edge sits at sceneRect.Height.
				int top = sceneRect.Height - (int)(highScoreImagesM[0].Height * scale);
                var srcRect = new RectangleF(0, 0, highScoreImagesM[0].Width, highScoreImagesM[0].Height);
                var dstRect = new RectangleF(originX, top, highScoreImagesM[0].Width * scale, highScoreImagesM[0].Height * scale);
                gr.DrawImage(highScoreImagesM[index], dstRect, srcRect, GraphicsUnit.Pixel);
                index = (index + 1) % highScoreImagesM.Length;
            }
        }
        /// <summary>
        /// Chooses the part of the background image that fills renderSize without distortion.
        /// Portrait keeps the full image height and crops a centered column; landscape keeps the
        /// full width and crops a centered band. Example: a 1000x1000 image for a 480x800 scene
        /// gives a scale of 1.25 and the source rectangle (200, 0, 600, 1000).
        /// </summary>
        public Rectangle getRenderBgSrcImgRect(Size renderSize)
        {
            Rectangle renderBgSourceRect;
            if (renderSize.Height > renderSize.Width)
            {
                //Take most of height and some of width
                double scale = (double)backgroundImageM.Height / renderSize.Height;
                Size halfSize = new Size((int)Math.Round(renderSize.Width * scale),
                    (int)Math.Round(renderSize.Height * scale));
                renderBgSourceRect = new Rectangle((backgroundImageM.Width - halfSize.Width) / 2, 0, halfSize.Width, halfSize.Height);
            }
            else
            {
                //Take all width, and cut off top and buttom
                double scale = (double)backgroundImageM.Width / renderSize.Width;
                Size halfSize = new Size(backgroundImageM.Width,
                    (int)Math.Round(renderSize.Height * scale));
                renderBgSourceRect = new Rectangle(0, (backgroundImageM.Height - halfSize.Height) / 2, halfSize.Width, halfSize.Height);
            }
            return renderBgSourceRect;
        }
        /// <summary>
        /// Copies the cached background to the screen, rebuilding the caches first when the scene
        /// size has changed. With onlyRenderTopHide it copies only the thin strip from
        /// getHideTopRect; render does this after drawing the bricks, so the strip covers any brick
        /// that reaches it.
        /// </summary>
        private void renderBg(Graphics gr, Rectangle sceneRect, bool onlyRenderTopHide)
        {
            // Uses Right and Bottom rather than Width and Height, so the cache also covers any
            // offset of sceneRect from the origin and can be drawn at (0, 0).
            Size sceneSize = new Size(sceneRect.Right, sceneRect.Bottom);

            Rectangle renderBgRect = new Rectangle(0, 0, sceneSize.Width, sceneSize.Height);

            if (sceneSize != prevBgSceneSizeM)
            {
                cachedBgM.Dispose();
                cachedBgM = new Bitmap(sceneSize.Width, sceneSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                cleanCachedBgM.Dispose();
                cleanCachedBgM = new Bitmap(sceneSize.Width, sceneSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            }
            // New caches lose everything painted onto them. The version text and both buttons are
            // marked for redrawing, and cleanCachedBgM is filled from the freshly scaled
            // background before anything else is painted onto cachedBgM.
            if (sceneSize != prevBgSceneSizeM)
            {
                hasRenderedVersionOnCachedBgM = false;

                prevBgSceneSizeM = sceneSize;
                prevBgSceneRectM = sceneRect;
                resetBtnStrCache();
                using (Graphics gCachedBackgroundImage = Graphics.FromImage(cachedBgM))
                {
                    var srcRect = getRenderBgSrcImgRect(sceneSize);
                    gCachedBackgroundImage.DrawImage(backgroundImageM, renderBgRect, srcRect, GraphicsUnit.Pixel);
                }
                using (var gCleanCachedBg = Graphics.FromImage(cleanCachedBgM))
                {
                    gCleanCachedBg.DrawImageUnscaled(cachedBgM, new Point(0, 0));
                }
            }

            Rectangle srcRenderRect = renderBgRect;
            if (onlyRenderTopHide)
            {
                srcRenderRect = renderBgRect = getHideTopRect(sceneRect);
                gr.DrawImage(cachedBgM, renderBgRect, srcRenderRect, GraphicsUnit.Pixel);
            }
            else
            {
                gr.DrawImage(cachedBgM, renderBgRect, renderBgRect, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Draws one frame in this order: background, bricks (except on setup screens), the top
        /// strip over the bricks, both buttons, the status bars with the sound and pause icons
        /// (except on startup, idle and setup screens), message boxes, and the record animation in
        /// FINISHED. A zero or negative size draws nothing. Version text and word list are handled
        /// after the lock is released and only into cachedBgM, so changes there, like button
        /// changes, appear from the next frame.
        /// </summary>
        public void render(Graphics gr, Rectangle sceneRect, DateTime now)
        {
            if (sceneRect.Width <= 0 || sceneRect.Height <= 0)
                return;
            lock (this)
            {
                renderBg(gr, sceneRect, false);
                // The current time is passed only in an online game against a real opponent;
                // otherwise Bricks.render gets MinValue.
                var nowOnline = gameTypeM == GameType.Online && settingsM.opponentName != "--MYSELF--" ? now : DateTime.MinValue;
                switch (stateM)
                {
                    case State.SETUP_GAME:
                    case State.SETUP_GAME_LOGON:
                    case State.SETUP_GAME_REGISTER:
                    case State.SETUP_GAME_HELP:
                    case State.SETUP_GAME_LOADING_DICT:
                        break;

                    default:
                        // The third argument is the time until the next row is due.
                        // addOneOrTwoBrickRows sets it to one full interval, and it falls toward
                        // zero as remainingSecondsM counts down.
                        bricks.render(gr, sceneRect, remainingSecondsM - nextAdvanceSecsM, getLevelAdvanceInterval(), nowOnline, getBtnEmSize(sceneRect),
				                      getBtnRect(sceneRect, 1));
                        break;
                }

                renderBg(gr, sceneRect, true);

                renderBtn(gr, sceneRect, 0, now, getBtnEmSize(sceneRect));
                renderBtn(gr, sceneRect, 1, now, getBtnEmSize(sceneRect));
                switch (stateM)
                {
                    case State.STARTUP:
                    case State.IDLE:
                    case State.SETUP_GAME_LOGON:
                    case State.SETUP_GAME:
                    case State.SETUP_GAME_HELP:
                    case State.SETUP_GAME_REGISTER:
                        break;
                    default:
                        renderTimeUsedBar(gr, sceneRect, now);
                        renderSoundOnOff(gr, sceneRect);
                        renderGameOnOff(gr, sceneRect);
                        break;
                }

                msgBoxMgrM.renderMsg(gr, getMessageRect(sceneRect), getBtnEmSize(sceneRect), now, bricks.lightBlueButton, bricks.lightGreyButton, bricks.lightRedButton);
                if (stateM == State.FINISHED && scoreM >= highScoreM)
                {
                    renderHighScoreAnimation( gr, sceneRect, now);
                }
            }

            renderVersion(gr, sceneRect);
            renderWordScore(gr, sceneRect);
        }

        /// <summary>
        /// Only landscape scenes have a word list. It sits in the right half, using the gap between
        /// the scene edge and button 0 as its margin. The method returns true when that rectangle
        /// or the newest entry differs from what was last drawn. Example: in an 800x480 scene
        /// button 0 starts 5.3 px in, so the list covers x 405.3 to 794.7 and y 5.3 to 474.7.
        /// </summary>
        private bool willRerenderWordScore( Rectangle sceneRect, out RectangleF wordScoreRect )
        {
            bool result = false;
            wordScoreRect = new RectangleF( 0, 0, 1, 1 );
            if( sceneRect.Width > sceneRect.Height )
            {
                RectangleF btnRect = getBtnRect(sceneRect, 0);
                float gapBetween = btnRect.Left - sceneRect.Left;

                wordScoreRect = new RectangleF( sceneRect.Left + sceneRect.Width / 2 + 1 * gapBetween,
                    sceneRect.Top + gapBetween,
                sceneRect.Width / 2 - 2 * gapBetween,
                sceneRect.Height - 2 * gapBetween );             
                result = prev_lastWordScoreIndex != lastWordScoreIndex ||
                    prev_wordScoreRectM != wordScoreRect;
            }


            return result;
        }
        /// <summary>
        /// Repaints the word list into cachedBgM when willRerenderWordScore reports a change,
        /// except on the help screen. It erases the area from the clean background, then draws the
        /// header, the separator and the stored entries newest first. Each row is one twenty-fifth
        /// of the area high.
        /// </summary>
        private void renderWordScore(Graphics inGr, Rectangle sceneRect)
        {
            RectangleF wordScoreRect;
            if (stateM != State.SETUP_GAME_HELP && willRerenderWordScore(sceneRect, out wordScoreRect))
            {
                prev_lastWordScoreIndex = lastWordScoreIndex;
                prev_wordScoreRectM = wordScoreRect;
                using (Graphics gr = Graphics.FromImage(cachedBgM))
                {
                    gr.DrawImage(cleanCachedBgM, wordScoreRect, wordScoreRect, GraphicsUnit.Pixel);
                    float lineHeight = wordScoreRect.Height / WORD_SCORE_WORD_COUNT;
                    var curRect = new RectangleF(wordScoreRect.Left, wordScoreRect.Top, wordScoreRect.Width, lineHeight);
                    using (Font font = new Font(SystemFonts.DefaultFont.FontFamily, (int)Math.Round(lineHeight), GraphicsUnit.Pixel))
                    {
                        s_wsiHeaderM.render(gr, curRect, font);
                        curRect.Offset(0, lineHeight);
                        s_wsiDelimiterM.render(gr, curRect, font);
                        curRect.Offset(0, lineHeight);
                        for (int i = 0; i < WORD_SCORE_WORD_COUNT; ++i)
                        {
                            // Walks backward from the newest slot. Example: with
                            // lastWordScoreIndex 27, i = 0 gives slot 2, then slot 1, slot 0 and
                            // slot 24. Empty slots are skipped without using a row.
                            var index = (WORD_SCORE_WORD_COUNT - i + lastWordScoreIndex) % WORD_SCORE_WORD_COUNT;
                            var item = wordScoreItems[index];
                            if (item == null)
                                continue;
                            item.render(gr, curRect, font);
                            curRect.Offset(0, lineHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints or erases the version text on cachedBgM once each time
        /// hasRenderedVersionOnCachedBgM is reset. In SETUP_GAME it centers the text in the row one
        /// button height above button 0, at 3% of the smaller scene dimension, and remembers that
        /// rectangle. In any other state it restores the remembered rectangle from the clean
        /// background.
        /// </summary>
        private void renderVersion(Graphics inGr, Rectangle sceneRect)
        {
            if (!hasRenderedVersionOnCachedBgM)
            {
                hasRenderedVersionOnCachedBgM = true;
                RectangleF lowerRect = getBtnRect(sceneRect, 0);
                lowerRect.Offset(0, -lowerRect.Height);
                string versionStr = "Version: " + versionStrM;
                float lessWide = 0.03f * Math.Min(sceneRect.Right, sceneRect.Bottom);
                Font font = new Font(SystemFonts.DefaultFont.FontFamily, lessWide, GraphicsUnit.Pixel);
                SizeF textSz = inGr.MeasureString(versionStr, font);

                var textBox = new RectangleF(0, 0, textSz.Width, textSz.Height);
                var versionRect = new RectangleF(lowerRect.Left + (lowerRect.Width - textBox.Width) / 2,
                                                 lowerRect.Top + (lowerRect.Height - textBox.Height) / 2,
                                                 textBox.Width, textBox.Height);
                if (stateM == State.SETUP_GAME)
                {
                    prevRenderVersionRectM = versionRect;
                    using (Graphics gCachedBackgroundImage = Graphics.FromImage(cachedBgM))
                    {
                        gCachedBackgroundImage.DrawString(versionStr, font, SystemBrushes.WindowText, versionRect);
                    }
                }
                else
                {
                    using (Graphics gCachedBackgroundImage = Graphics.FromImage(cachedBgM))
                    {
                        gCachedBackgroundImage.DrawImage(cleanCachedBgM, prevRenderVersionRectM, prevRenderVersionRectM, GraphicsUnit.Pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Debug overlay that draws two averages above the buttons. Every 100th call rebuilds both
        /// text bitmaps and clears the totals, so each figure shown is the mean milliseconds per
        /// call over the previous 100 calls. Between rebuilds the cached bitmaps are drawn
        /// unchanged.
        /// </summary>
        private void renderDebugInfo(Graphics gr, Rectangle sceneRect, DateTime now)
        {
            RectangleF btnRect = getBtnRect(sceneRect, 0);
            btnRect.Offset(0, -btnRect.Height * 2);
            var dbgRectSize = new SizeF(btnRect.Width / 2, btnRect.Height );
            var dbgRect = new RectangleF(btnRect.Left + (btnRect.Width - dbgRectSize.Width) / 2, btnRect.Top + (btnRect.Height - dbgRectSize.Height) / 2,
                dbgRectSize.Width, dbgRectSize.Height);
            if (countDbg % 100 == 0)
            {
                string str = String.Format("TiSiLaRe: {0}", prevRenderSpanM / 100);
                using (Font font = new Font(SystemFonts.DefaultFont.FontFamily, 0.03f * sceneRect.Width, GraphicsUnit.Pixel))
                {
                    if (bmpDbgM[0] != null)
                        bmpDbgM[0].Dispose();
                    bmpDbgM[0] = new Bitmap((int)dbgRect.Width, (int)dbgRect.Height,
                                                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics gCachedDbg = Graphics.FromImage(bmpDbgM[0]))
                    {
                        gCachedDbg.FillRectangle(Brushes.White, new RectangleF(0, 0, dbgRect.Width, 0.03f * sceneRect.Width));
                        gCachedDbg.DrawString(str, font, SystemBrushes.WindowText,
                                      new RectangleF(0, 0, dbgRect.Width, 0.03f * sceneRect.Width));
                    }
                }
                prevRenderSpanM = 0;
            }
            prevRenderSpanM += (int)(now - prevRenderTimeM).TotalMilliseconds;
            prevRenderTimeM = now;
            gr.DrawImageUnscaled(bmpDbgM[0], Point.Round(new PointF(0, dbgRect.Top)));

            btnRect.Offset(0, btnRect.Height);
            dbgRectSize = new SizeF(btnRect.Width / 2, btnRect.Height );
            dbgRect = new RectangleF(btnRect.Left + (btnRect.Width - dbgRectSize.Width) / 2, btnRect.Top + (btnRect.Height - dbgRectSize.Height) / 2,
                dbgRectSize.Width, dbgRectSize.Height);
            if (countDbg % 100 == 0)
            {
                string str = String.Format("TiToRe: {0}", renderMsecsM / 100);
                using (Font font = new Font(SystemFonts.DefaultFont.FontFamily, 0.03f * sceneRect.Width, GraphicsUnit.Pixel))
                {
                    if (bmpDbgM[1] != null)
                        bmpDbgM[1].Dispose();
                    bmpDbgM[1] = new Bitmap((int)dbgRect.Width, (int)dbgRect.Height,
                                                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics gCachedDbg = Graphics.FromImage(bmpDbgM[1]))
                    {
                        gCachedDbg.FillRectangle(Brushes.White, new RectangleF(0, 0, dbgRect.Width, 0.03f * sceneRect.Width));
                        gCachedDbg.DrawString(str, font, SystemBrushes.WindowText, 
                                      new RectangleF(0, 0, dbgRect.Width, 0.03f * sceneRect.Width));
                    }
                }
                renderMsecsM = 0;
            }
            gr.DrawImageUnscaled(bmpDbgM[1], new Point(0, (int)Math.Round(dbgRect.Top)));
            ++countDbg;
        }

        /// <summary>
        /// Draws the status area on button row 1, but only while that button's cached label is
        /// empty, so the status area and a labelled second button are never drawn together. The
        /// status text comes from a cached bitmap, a time bar fills the top tenth of the row, and a
        /// score bar fills the bottom tenth.
        /// </summary>
        private void renderTimeUsedBar(Graphics gr, Rectangle sceneRect, System.DateTime now)
        {
            RectangleF sizRect = getBtnRect(sceneRect, 1);
            RectangleF bottomRect = sizRect;
            Brush bBrush = Brushes.Green;

            if( btnCacheM[1].text == "" )
            { 
                string msg = statusMessageM.getStatusMessage();
                RectangleF textRect = new RectangleF(bottomRect.Left, bottomRect.Top + bottomRect.Height / 10,
                    bottomRect.Width, bottomRect.Height * 8 / 10);
                // The bitmap is rebuilt only when the status text changes. It first copies the
                // background under the text area from cachedBgM and then draws the text over it,
                // so the opaque bitmap looks like text drawn on the background.
                if( msg != prevStatusMessageM )
                {
                    prevStatusMessageM = msg;
                    cachedStatusMessageBitmapM.Dispose();
                    cachedStatusMessageBitmapM = new Bitmap( (int)Math.Round(textRect.Width), 
                                                             (int)Math.Round(textRect.Height), System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                    using (Graphics gCachedBackgroundImage = Graphics.FromImage(cachedStatusMessageBitmapM))
                    {
                        var renderBgRect = new RectangleF( 0, 0, textRect.Width, textRect.Height);

                        gCachedBackgroundImage.DrawImage(cachedBgM, renderBgRect, textRect, GraphicsUnit.Pixel);
                        using (Font font = new Font(SystemFonts.DefaultFont.FontFamily, textRect.Height / 2.7f, GraphicsUnit.Pixel))
                        {
                            var renderMsgRect = new RectangleF(textRect.Left, textRect.Top, textRect.Width, textRect.Height);
                            renderMsgRect.Offset( -textRect.Left, -textRect.Top );

                            gCachedBackgroundImage.DrawString(msg, font, Brushes.Black, renderMsgRect);
                        }
                    }
                }
                gr.DrawImageUnscaled(cachedStatusMessageBitmapM, Point.Round(new PointF(textRect.Left, textRect.Top)));

                sizRect.Height = bottomRect.Height / 10;

                gr.FillRectangle(Brushes.White, sizRect);

                // The green part of the time bar grows with elapsed level time, after remaining
                // time is clamped to 0 through 60. Example: 45.4 s remaining rounds to 45, giving
                // (60 - 45) / 60, a quarter of the width.
                sizRect.Width = (float)(sizRect.Width * (LEVEL_SECONDS - Math.Min(LEVEL_SECONDS, Math.Max(0, Math.Round(remainingSecondsM)))) / LEVEL_SECONDS);

                gr.FillRectangle(bBrush, sizRect);

                var t = new RectangleF(bottomRect.Left, bottomRect.Bottom - bottomRect.Height / 10, bottomRect.Width, bottomRect.Height / 10);

                gr.FillRectangle(Brushes.Red, t);

                // Score bar: red across the whole width, then green for this player's share of the
                // combined score. Example: 30 points against 10 gives three quarters green. With a
                // total of 0 the green bar keeps the full width, and in a solo game any score
                // fills it completely.
                if (getTotalScore() != 0)
                {
                    t.Width = t.Width * scoreM / getTotalScore();
                }
                gr.FillRectangle(Brushes.Green, t);
            }
        }

        private Rectangle getTimeUsedRect(Size size)
        {
            int height = size.Height / 9;
            return new Rectangle(0, size.Height - height, size.Width, height);
        }

        /// <summary>
        /// Thin strip along the top of the scene, 1/54 of its height plus the scene's top offset.
        /// render repaints it over the bricks, and onTouch ignores brick touches inside it.
        /// Example: a scene 540 high with Top 0 gives a 10-pixel strip.
        /// </summary>
        public Rectangle getHideTopRect(Rectangle sceneRect)
        {
            int hideTopRectHeight = (int)(sceneRect.Height / 54.0);

            var hideTopRect = new Rectangle(sceneRect.Left, 0, sceneRect.Width,
                                                 hideTopRectHeight + sceneRect.Top);

            return hideTopRect;
        }
        /// <summary>
        /// Font size for button text: the smaller of 9% of the width and 0.52/9 of the height,
        /// using only the left half's width in landscape. Example: 480x800 gives min(43.2, 46.2) =
        /// 43.2.
        /// </summary>
        public float getBtnEmSize(Rectangle sceneRect)
        {
            if (sceneRect.Width > sceneRect.Height)
            {
                sceneRect = new Rectangle( sceneRect.Left, sceneRect.Top, sceneRect.Width / 2, sceneRect.Height );
            }
            float byWidth = 0.9f * sceneRect.Width / 10;
            float byHeight = 0.52f * sceneRect.Height / 9;
            return Math.Min(byWidth, byHeight);
        }
        /// <summary>
        /// Rectangle of a button row. The scene height is split into ninths with integer division.
        /// Button 0 takes the second ninth from the bottom and button 1 the last ninth, each inset
        /// by a tenth of a ninth on every side. Width is the full scene, or the left half in
        /// landscape. Example: a 480x810 scene gives ninths of 90 and an inset of 9, so button 0
        /// sits at y 639 and button 1 at y 729, both 462 wide and 72 high.
        /// </summary>
        public RectangleF getBtnRect(Rectangle sceneRect, int btnNumber)
        {
            var height = sceneRect.Height / 9;	//Default: 50
            var btnImageFrame = 0.1f * height;	//Default: 5
            var btnHitOffset = btnImageFrame;

            double width = sceneRect.Width > sceneRect.Height ? 0.5 : 1.0;

            var rect = new RectangleF(btnImageFrame + sceneRect.Left,
                                  sceneRect.Top + sceneRect.Height - height * (2 - btnNumber) + btnHitOffset,
                                  (int)(sceneRect.Width * width) - btnImageFrame * 2, 
                                  height - btnHitOffset * 2);	//Default, height: 50 *0.9 - 5 * 2

            return rect;
        }

        /// <summary>
        /// Marks both cached buttons with an empty label and a 1x1 rectangle, so the next renderBtn
        /// finds no match and repaints both buttons onto the rebuilt background.
        /// </summary>
        private void resetBtnStrCache()
        {
            btnCacheM[0].setCatchedBgBtnInfo("", new Rectangle(0, 0, 1, 1), BtnCacheItem.Emphase.No);
            btnCacheM[1].setCatchedBgBtnInfo("", new Rectangle(0, 0, 1, 1), BtnCacheItem.Emphase.No);
        }

        /// <summary>
        /// Picks each button's label for the current state and sets emphase when the button should
        /// use the yellow image. An empty string means the button is not drawn.
        /// </summary>
        private String getBtnStrForCurrState(int btnNo, DateTime now, ref BtnCacheItem.Emphase emphase )
        {
            emphase = BtnCacheItem.Emphase.No;
            String btnTextStr = "";
            switch (stateM)
            {
                case State.IDLE:
                    btnTextStr = (btnNo == 0) ? "Play again!" : "Check scores online!";
                    break;
                case State.SETUP_GAME_LOGON:
                    if (btnNo == 0)
                    {
                        if (!setupGameBtnPlayLogonEnabledM)
                        {
                            btnTextStr = "Logon in progress...";
                        }
                        else
                        {
                            btnTextStr = "Logon!";
                        }
                    }
                    if (btnNo == 1)
                    {
                        btnTextStr = String.Format("New user registration");
                    }
                    break;
                case State.SETUP_GAME:
                    if (btnNo == 0)
                    {
                        if (!setupGameBtnPlayLogonEnabledM)
                        {
                            btnTextStr = "Logon in progress...";
                        }
                        else
                        {
                            btnTextStr = "Play!";
                        }
                    }
                    if (btnNo == 1)
                        btnTextStr = "Help...";
                    break;
                case State.FINISHED:
                    btnTextStr = (btnNo == 0) ? "Share your score!" : "";
                    break;
                case State.STARTUP:
                    btnTextStr = (btnNo == 0) ? "Play offline" : "Play online";
                    break;
                case State.RUNNING:
                case State.RUNNING_LEVEL_FINISHED:
                case State.RUNNING_PAUSED:
                    if (btnNo == 0)
                    {
                        btnTextStr = "Word!";
                        // In the last four seconds of a level the Word button shows the rounded
                        // seconds left and turns yellow. Example: 3.4 s gives "Word! (3s left)".
                        if (remainingSecondsM < 4.0)
                        {
                            btnTextStr = (btnNo == 0) ?
                                "Word! (" + (int)Math.Round(remainingSecondsM) + "s left)" : "";
                            emphase = BtnCacheItem.Emphase.Yes;
                        }
                        // When getMaxBricksInRow equals Bricks.BRICK_ROWS and the time check also
                        // holds, s_shouldEmphase decides the emphasis instead, replacing the value
                        // set just above, so the button alternates between green and yellow.
                        if (bricks.getMaxBricksInRow() == Bricks.BRICK_ROWS &&
                            (nextAdvanceSecsM - remainingSecondsM) < 4.0)
                        {
                            emphase = BtnCacheItem.s_shouldEmphase(remainingSecondsM);
                        }

                    }
                    break;
            }

            return btnTextStr;
        }
        /// <summary>
        /// Remembers what was last painted for one button, so renderBtn can skip buttons that have
        /// not changed. It is a struct held in btnCacheM, so methods called through btnCacheM[i]
        /// change the array element itself; copying an element into a local variable first would
        /// lose the update.
        /// </summary>
        private struct BtnCacheItem
        {
            public enum Emphase
            {
                No,
                Yes,
            }
            /// <summary>
            /// Returns Yes while the fractional part of the seconds is below one half, so the
            /// emphasis flips every half second. Example: 3.3 gives Yes and 3.7 gives No.
            /// </summary>
            public static Emphase s_shouldEmphase(double secsRemaining)
            {
                Emphase emphase = Emphase.No;
                if (secsRemaining - (int)secsRemaining < 0.5)
                {
                    emphase = Emphase.Yes;
                }
                return emphase;
            }
            public BtnCacheItem(String text, Rectangle rect, Bitmap bitmap, Emphase emphase)
                : this()
            {
                this.textM = text;
                this.rect = rect;
                this.bitmapM = bitmap;
                this.emphaseM = emphase;
            }
            public String text 
            { 
                get 
                {
                    return textM; 
                }
                set 
                {
                    textM = value;
                }
            }
            private String textM;
			public RectangleF rect { get ; private set; }
            public Bitmap bitmap { get { return bitmapM; } }
            private Bitmap bitmapM;

            /// <summary>
            /// A button needs repainting when its label, rectangle or emphasis has changed.
            /// </summary>
            internal bool matchesCachedBgBtn(string text, RectangleF rect, Emphase emphase)
            {
                return this.text == text && this.rect == rect &&
                    emphaseM == emphase;
            }

            internal void setCatchedBgBtnInfo(string text, RectangleF rect, Emphase emphase)
            {
                this.text = text;
                this.rect = rect;
                this.bitmapM = bitmap;
                this.emphaseM = emphase;
            }

            private Emphase emphaseM;
       }

        /// <summary>
        /// One cache entry per button row, indexed by button number.
        /// </summary>
        BtnCacheItem[] btnCacheM = new BtnCacheItem[MAX_BUTTONS];

        private static StringFormat wordBtnStringFormatM = new StringFormat();

        /// <summary>
        /// One bitmap per icon state, built on first use and rebuilt whenever the icon size
        /// changes.
        /// </summary>
        private Bitmap[] soundBitmapsCacheM = new Bitmap[(int)OffOn.ItemCount];
        private Bitmap[] gamePlayPauseBitmapsCacheM = new Bitmap[(int)OffOn.ItemCount];
        private enum OffOn
        {
            Off,
            On,
            ItemCount,
        };
        /// <summary>
        /// Draws the sound toggle at the left of button row 1: green with the sound-on image when
        /// sound is on, red with the sound-off image when it is off. The composite image is cached
        /// per state and rebuilt only when its rounded size changes.
        /// </summary>
        private void renderSoundOnOff(Graphics inGr, Rectangle sceneRect)
        {
            var rect = getSoundOnOffRect(sceneRect, false);
            OffOn onOff = settingsM.soundIsOn ? OffOn.On : OffOn.Off;
            Bitmap bmp = soundBitmapsCacheM[(int)onOff];
            int width = (int)Math.Round(rect.Width);
            int height = (int)Math.Round(rect.Height);
			if (bmp == null || bmp.Width != width || bmp.Height != height)
            {
                if (bmp != null)
                    bmp.Dispose();
                bmp = soundBitmapsCacheM[(int)onOff] = new Bitmap(width, height, 
                                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics gr = Graphics.FromImage(bmp))
                {
                    var srcRect = new RectangleF(0, 0, bricks.redButton.Width, bricks.redButton.Height);
                    var dstRect = new RectangleF(0, 0, width, height);
                    dstRect = s_getBtnImageRect(dstRect);
                    if (onOff == OffOn.Off)
                    {
                        gr.DrawImage(bricks.redButton, dstRect, srcRect, GraphicsUnit.Pixel);
                        gr.DrawImage(soundOffImage, dstRect, new RectangleF(0, 0, soundOffImage.Width, soundOffImage.Height), GraphicsUnit.Pixel);
                    }
                    else
                    {
                        gr.DrawImage(bricks.greenButton, dstRect, srcRect, GraphicsUnit.Pixel);
                        gr.DrawImage(soundOnImage, dstRect, new RectangleF(0, 0, soundOnImage.Width, soundOnImage.Height), GraphicsUnit.Pixel);
                    }
                }
            }
            inGr.DrawImageUnscaled(bmp, new Point((int)Math.Round(rect.Left), (int)Math.Round(rect.Top)));
        }

        /// <summary>
        /// Square icon area, two thirds of button 1's height, at the button's left edge and
        /// vertically centered. With touchSize the rectangle grows by its own size on every side,
        /// which triples both dimensions. Example: a 72-pixel button gives a 48-pixel icon and a
        /// 144-pixel touch area.
        /// </summary>
        private RectangleF getSoundOnOffRect(Rectangle sceneRect, bool touchSize)
        {
            RectangleF rect = getBtnRect(sceneRect, 1);

            var img_rect = new RectangleF(rect.Left, rect.Top + rect.Height / 6, 
                                        rect.Height * 2.0f / 3, rect.Height * 2.0f / 3);

            if (touchSize)
                img_rect.Inflate(img_rect.Width, img_rect.Height);

            return img_rect;
        }


        /// <summary>
        /// Shows the pause/play toggle at the right of button row 1, only in --MYSELF-- games,
        /// which are also the only games onTouch allows to pause. While running it is green with
        /// the pause image; while paused it is red with the play image. Its bitmaps are cached the
        /// same way as the sound icon.
        /// </summary>
        private void renderGameOnOff(Graphics inGr, Rectangle sceneRect)
        {
            if (settingsM.opponentName == "--MYSELF--")
            {
                var rect = getGameRunPauseRect(sceneRect, false);
                OffOn pauseRunOn = (stateM == State.RUNNING_PAUSED) ? OffOn.Off : OffOn.On;
                Bitmap bmp = gamePlayPauseBitmapsCacheM[(int)pauseRunOn];
                int width = (int)Math.Round(rect.Width);
                int height = (int)Math.Round(rect.Height);
                if (bmp == null || bmp.Width != width || bmp.Height != height)
                {
                    if (bmp != null)
                        bmp.Dispose();
                    bmp = gamePlayPauseBitmapsCacheM[(int)pauseRunOn] =
                        new Bitmap(width, height,
                                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics gr = Graphics.FromImage(bmp))
                    {
                        var srcRect = new RectangleF(0, 0, bricks.redButton.Width, bricks.redButton.Height);
                        var dstRect = new RectangleF(0, 0, width, height);
                        dstRect = s_getBtnImageRect(dstRect);
                        if (pauseRunOn == OffOn.Off)
                        {
                            gr.DrawImage(bricks.redButton, dstRect, srcRect, GraphicsUnit.Pixel);
                            gr.DrawImage(gamePlayImage, dstRect, new RectangleF(0, 0, gamePlayImage.Width, gamePlayImage.Height), GraphicsUnit.Pixel);
                        }
                        else
                        {
                            gr.DrawImage(bricks.greenButton, dstRect, srcRect, GraphicsUnit.Pixel);
                            gr.DrawImage(gamePauseImage, dstRect, new RectangleF(0, 0, gamePauseImage.Width, gamePauseImage.Height), GraphicsUnit.Pixel);
                        }
                    }
                }
                inGr.DrawImageUnscaled(bmp, new Point((int)Math.Round(rect.Left), (int)Math.Round(rect.Top)));
            }
        }

        /// <summary>
        /// Same square as getSoundOnOffRect, but aligned to the right edge of button 1.
        /// </summary>
        private RectangleF getGameRunPauseRect(Rectangle sceneRect, bool touchSize)
        {
            RectangleF rect = getBtnRect(sceneRect, 1);

            var img_rect = new RectangleF(rect.Right - rect.Height * 2.0f / 3, rect.Top + rect.Height / 6,
                                        rect.Height * 2.0f / 3, rect.Height * 2.0f / 3);

            if (touchSize)
                img_rect.Inflate(img_rect.Width, img_rect.Height);

            return img_rect;
        }

        private const float SIDE_TRANSP_FRACTION = 0.0f;

        /// <summary>
        /// Grows a rectangle by SIDE_TRANSP_FRACTION of its height on each side. With the fraction
        /// at 0 it returns the same rectangle.
        /// </summary>
        public static RectangleF s_getBtnImageRect(RectangleF dstRect)
        {
            var rect = new RectangleF( dstRect.Left - dstRect.Height * SIDE_TRANSP_FRACTION,
                                    dstRect.Top - dstRect.Height * SIDE_TRANSP_FRACTION,
                                    dstRect.Width + dstRect.Height * SIDE_TRANSP_FRACTION * 2,
                                    dstRect.Height + dstRect.Height * SIDE_TRANSP_FRACTION * 2);
            return rect;
        }
        /// <summary>
        /// Draws a button image stretched to btnImageBmpRect, plus optional centered text, and
        /// returns the text rectangle. The text area is inset by 8.5% of the height on each side
        /// and shifted up and left by SHADE_FRACTION of the height. With a null Graphics nothing is
        /// drawn and only the rectangle is computed. Example: for a button 40 high the inset is 3.4
        /// px and the shift 0.8 px, so text starts 2.6 px from the left edge and is 6.8 px narrower
        /// than the button.
        /// </summary>
        public static RectangleF s_renderBtnHelper(Graphics gr, Image imgBtn, RectangleF btnImageBmpRect, string str,
					  float btnEmSize, Brush charBrush = null, string fontName = null)
        {
            float charSize = btnEmSize;

            RectangleF dstCharRect =
                                new RectangleF(btnImageBmpRect.Left + btnImageBmpRect.Height * 0.085f - btnImageBmpRect.Height * SHADE_FRACTION,
                                    btnImageBmpRect.Top + btnImageBmpRect.Height * 0.085f - btnImageBmpRect.Height * SHADE_FRACTION,
                                    btnImageBmpRect.Width - btnImageBmpRect.Height * SIDE_TRANSP_FRACTION * 0 - btnImageBmpRect.Height * 0.085f * 2,
                                    btnImageBmpRect.Height - btnImageBmpRect.Height * SIDE_TRANSP_FRACTION * 0 - btnImageBmpRect.Height * 0.085f * 2);
            if (gr != null)
            {
                if (imgBtn != null)
                {
                    // Source image have left end and right end, center is one color
                    // Render left end, then right end, and then center, interpolating center
                    // to fill.
                    // Left end
                    var srcRect = new RectangleF(0, 0, imgBtn.Height / 4f, imgBtn.Height);
                    // Each end cap is a quarter of the height wide in both source and destination,
                    // so the caps keep their proportions at any button width. Destination
                    // rectangles are rounded to whole pixels.
                    RectangleF dstRect = Rectangle.Round(new RectangleF(btnImageBmpRect.Left, btnImageBmpRect.Top,
                        btnImageBmpRect.Height / 4, btnImageBmpRect.Height));
                    gr.DrawImage(imgBtn, dstRect, srcRect, GraphicsUnit.Pixel);
                    // Right end
                    var srcRightRect = new RectangleF(imgBtn.Height - imgBtn.Height / 4f, 0, imgBtn.Height / 4f, imgBtn.Height);
                    RectangleF dstRightRect = Rectangle.Round(new RectangleF(btnImageBmpRect.Right - btnImageBmpRect.Height / 4,
                        btnImageBmpRect.Top,
                        btnImageBmpRect.Height / 4, btnImageBmpRect.Height));
                    gr.DrawImage(imgBtn, dstRightRect, srcRightRect, GraphicsUnit.Pixel);
                    // Center
                    if (btnImageBmpRect.Width > dstRect.Width + dstRightRect.Width)
                    {
                        // The middle part is stretched to fill whatever the caps leave, and it is
                        // skipped when the button is too narrow to leave anything between them.
                        var srcCenterRect = new RectangleF( srcRect.Right, srcRect.Top, 
                            (float)Math.Round(srcRightRect.Left - srcRect.Right), srcRect.Height );
                        var dstCenterRect = new RectangleF(dstRect.Right, dstRect.Top,
                            (float)Math.Round(dstRightRect.Left - dstRect.Right), dstRect.Height);
                        gr.DrawImage(imgBtn, dstCenterRect, srcCenterRect, GraphicsUnit.Pixel);
                    }
                }

                if (str != null && str.Length > 0)
                {
                    // The font comes from fontName or the default family, at btnEmSize pixels, and
                    // is disposed right after drawing.
                    Font font = null;
                    if (fontName != null)
                    {
                        font = new Font(fontName, charSize,
                                            GraphicsUnit.Pixel);
                    }
                    else
                    {
                        font = new Font(SystemFonts.DefaultFont.FontFamily, charSize,
                                        GraphicsUnit.Pixel);
                    }
                    gr.DrawString(str, font, charBrush != null ? charBrush : SystemBrushes.WindowText, dstCharRect, wordBtnStringFormatM);
                    font.Dispose();
                }
            }
            return dstCharRect;
        }
        /// <summary>
        /// Repaints one button into cachedBgM, not into inGr, and only when its label, rounded
        /// rectangle or emphasis differs from the cache, so the result appears from the next frame.
        /// The area is erased from cleanCachedBgM first, so an empty label leaves plain background.
        /// </summary>
        private void renderBtn(Graphics inGr, Rectangle sceneRect, int btnNo, DateTime now, float btnEmSize)
        {
            RectangleF btnRect = Rectangle.Round(s_getBtnImageRect(getBtnRect(sceneRect, btnNo)));

            Brush charBrush = SystemBrushes.WindowText;
            BtnCacheItem.Emphase emphase = BtnCacheItem.Emphase.No;
            String btnTextStr = getBtnStrForCurrState(btnNo, now, ref emphase);

            if (!btnCacheM[btnNo].matchesCachedBgBtn(btnTextStr, btnRect, emphase ))
            {
                RectangleF oldRect = btnCacheM[btnNo].rect;
                btnCacheM[btnNo].setCatchedBgBtnInfo(btnTextStr, btnRect, emphase);
                using (Graphics gr = Graphics.FromImage(cachedBgM))
                {
                    // When the button has moved, its old area is erased as well.
                    if (btnRect != oldRect)
                    {
                        gr.DrawImage(cleanCachedBgM, oldRect, oldRect, GraphicsUnit.Pixel);
                    }
                    gr.DrawImage(cleanCachedBgM, btnRect, btnRect, GraphicsUnit.Pixel);

                    if( btnTextStr.Length > 0 )
                    { 
                        // Green by default and yellow when emphasised; button 1 is light blue on
                        // the idle, logon and setup screens.
                        Image imgBtn = emphase == BtnCacheItem.Emphase.No ? bricks.greenButton : bricks.yellowButton;

                        if (btnNo == 1)
                        {
                            if (stateM == State.IDLE || stateM == State.SETUP_GAME_LOGON || stateM == State.SETUP_GAME)
                                imgBtn = bricks.lightBlueButton;
                        }

                        String fontName = null;
                        s_renderBtnHelper(gr, imgBtn, btnRect, btnTextStr, btnEmSize, charBrush, fontName);
				    }
                }
            }
        }
        /// <summary>
        /// Seconds still to wait before a paused game may resume, measured from pauseTimeM to
        /// lastActivityTimeM, which onTimer moves to now on every paused tick. Example: a game
        /// paused 12 s ago gives 30 - 12 = 18; from 30 s on the result stays at 0.
        /// </summary>
        private int getPausedGamePlaySecsLeft()
        {
            return (int)Math.Max(0.0, MIN_PAUSE_SECS - (lastActivityTimeM - pauseTimeM).TotalSeconds);
        }

        /// <summary>
        /// Puts the game into RUNNING_PAUSED. Through changeToStatePaused it has an effect only in
        /// RUNNING or RUNNING_LEVEL_FINISHED.
        /// </summary>
        public void onPause(DateTime now)
        {
            changeToStatePaused(now);
        }

        /// <summary>
        /// The periodic driver. It first counts down the level clock, then closes any message box
        /// that belongs to a state that is no longer current, and then handles the current state:
        /// making the record text blink, starting play after the dictionary step, counting down the
        /// pause and level-finished waits, running the start-screen demo, adding rows and ending
        /// levels or games, or stepping through the online handshake. The status text is advanced
        /// last.
        /// </summary>
        public void onTimer( DateTime now )
        {
            lock (this)
            {
                updateRemainingSeconds(now);
                // Each box field is set to null when its box is closed, so the owning state builds
                // a new box the next time it is entered.
                if (stateM != State.REMOTE_GAME_SETUP && msgBoxOnlineGameM != null)
                {
                    msgBoxMgrM.closeMsgBox(msgBoxOnlineGameM);
                    msgBoxOnlineGameM = null;
                }
                if (stateM != State.RUNNING_PAUSED && msgBoxPausedM != null)
                {
                    msgBoxMgrM.closeMsgBox(msgBoxPausedM);
                    msgBoxPausedM = null;
                }
                if (stateM != State.CANCELED && msgBoxCanceledM != null)
                {
                    msgBoxMgrM.closeMsgBox(msgBoxCanceledM);
                    msgBoxCanceledM = null;
                }
                if (stateM != State.RUNNING_LEVEL_FINISHED && msgBoxLevelFinishedM != null)
                {
                    msgBoxMgrM.closeMsgBox(msgBoxLevelFinishedM);
                    msgBoxLevelFinishedM = null;
                }
                if (stateM != State.FINISHED && msgBoxFinishedM != null)
                {
                    msgBoxMgrM.closeMsgBox(msgBoxFinishedM);
                    msgBoxFinishedM = null;
                }

                switch (stateM)
                {
                    // highScoreM exceeds prevHighScoreM only after a new record, so only then is
                    // the finish text refreshed to make the new record blink.
                    case State.FINISHED:
                        if (highScoreM > prevHighScoreM)
                        {
                            msgBoxFinishedM.setMsg(updateHighScoreMsg(now, false));
                        }
                        break;
                    // Second half of changeToStateSetupLoadingDict: SETUP_GAME is restored so that
                    // changeToStateRunning accepts the call.
                    case State.SETUP_GAME_LOADING_DICT_FINISHED:
                        stateM = State.SETUP_GAME;
                        changeToStateRunning();
                        break;

                    case State.RUNNING_PAUSED:
                        // Keeps moving the activity time while paused. This makes
                        // getPausedGamePlaySecsLeft count down, and it also stops the inactivity
                        // check from firing as soon as play resumes.
                        lastActivityTimeM = now;
                        var ppTxt = String.Format("Game is paused!\r\n \r\nYou may resume\r\ngame{0}{1}{2},\r\nby tapping play button\r\nat bottom right.\r\n", 
                                   getPausedGamePlaySecsLeft() > 0 ? " in " : "",
                            getPausedGamePlaySecsLeft() > 0 ? getPausedGamePlaySecsLeft().ToString() : "",
                            getPausedGamePlaySecsLeft() > 0 ? " seconds" : "");
                        if (msgBoxPausedM == null)
                        {
                            // The box has no tap action, so it stays up until the state leaves
                            // RUNNING_PAUSED.
                            msgBoxPausedM = msgBoxMgrM.showMsgBox(ppTxt, "", "",
                                (x) =>
                                {
                                    // Don't close when showing...
                                });
                        }
                        msgBoxPausedM.setMsg(ppTxt);
                        break;
                    // On the start screen a demo plays: demo rows are added every 4 s, and the
                    // 60-second clock restarts whenever it reaches zero.
                    case State.STARTUP:
                        demoMgrM.onTimer(now, this);
                        if (remainingSecondsM <= nextAdvanceSecsM)
                        {
                            demoMgrM.addOneOrTwoDemoRows(now, bricks, remainingSecondsM);
                            nextAdvanceSecsM -= getLevelAdvanceInterval();
                        }
                        if (remainingSecondsM <= 0.0)
                        {
                            remainingSecondsM = LEVEL_SECONDS;
                            nextAdvanceSecsM = LEVEL_SECONDS;
                        }
                        break;
                    case State.RUNNING_LEVEL_FINISHED:
                        // Waits LEVEL_FINISHED_WAIT_TIME seconds from the moment the level ended,
                        // then continues to the next level; until then the box shows a countdown.
                        // Example: a level that ended at time t continues on the first tick after
                        // t + 5 s.
                        var waitTime = levelFinishedTimeM.AddSeconds(LEVEL_FINISHED_WAIT_TIME);
                        if (now > waitTime)
                        {
                            msgBoxMgrM.closeMsgBox(msgBoxLevelFinishedM);
                            this.changeToStateRunning();
                        }
                        else
                        {
                            // Against a real opponent the text also shows the opponent's score.
                            if (settingsM.opponentName != "--MYSELF--")
                            {
                                msgBoxLevelFinishedM.setMsg(
                                    String.Format("Level {0} finished!\r\nYour score: {1} ({2})\r\nOpponent score: {3}\r\nStarting in: {4} secs.\r\nMin. word len is: {5} \r\n \r\n\u00B4\r\n",
                                           levelM,
                                           scoreM, levelScoreM,
                                           scoreOpponentM,
                                           (int)(waitTime - now).TotalSeconds,
                                           getMinWordLength()
                                           ));
                            }
                            else
                            {
                                msgBoxLevelFinishedM.setMsg(
                                    String.Format("Level {0} finished!\r\nYour score: {1} ({2})\r\n \r\nStarting in {3} secs.\r\nMin. word len is: {4} \r\n",
                                           levelM,
                                           scoreM,
                                           levelScoreM,
                                           (int)(waitTime - now).TotalSeconds,
                                           getMinWordLength()
                                           ));
                            }
                        }
                        break;
                    case State.RUNNING:
                        // 180 seconds without a touch or an opponent selection cancels the game.
                        if ((now - lastActivityTimeM).TotalSeconds > MAX_INACTIVITY_SECS)
                        {
                            changeToStateCanceled(String.Format("No activity in game.\r\nfor {0} seconds.\r\n", MAX_INACTIVITY_SECS), false);
                        }
                        // When the level clock reaches zero, only the side where onlineGameM
                        // reports the Inviter role ends the level. Otherwise the level ends when a
                        // RUNNING_LEVEL_FINISHED game event arrives through gameChangedSubscriber.
                        if (remainingSecondsM <= 0.0)
                        {
                            if (onlineGameM.getMyRole() == Game.Role.Inviter)
                            {
                                changeToLevelFinished();
                            }
                        }
                        else if (remainingSecondsM <= nextAdvanceSecsM)
                        {
                            // At each advance the game first checks whether it is over: against a
                            // real opponent when either score passes settingsM.multiFinishScore,
                            // and in solo play when getMaxBricksInRow has reached BRICK_ROWS. Both
                            // checks apply only on the inviter side. If the game is not over, new
                            // rows are added.
                            bool finished = false;
                            if (settingsM.opponentName != "--MYSELF--")
                            {
                                if (onlineGameM.getMyRole() == Game.Role.Inviter &&
                                    (scoreOpponentM > settingsM.multiFinishScore || scoreM > settingsM.multiFinishScore))
                                {
                                    finished = true;
                                }
                            }
                            else
                            {
                                if ((bricks.getMaxBricksInRow() >= Bricks.BRICK_ROWS) && onlineGameM.getMyRole() == Game.Role.Inviter)
                                {
                                    finished = true;
                                }
                            }
                            if (finished)
                            {
                                changeToStateFinished();
                            }
                            else
                            {
                                // addThreeM is true only for the first advance of a level.
                                addOneOrTwoBrickRows(now, addThreeM);
                                addThreeM = false;
                            }
                        }
                        statusMessageM.updateScore((int)Math.Round(remainingSecondsM), scoreM, levelScoreM, levelM,
                            gameType == GameType.Online ? onlineGameM.getRemoteUserName() : "");
                        break;
                    // Online handshake, driven by the Game state and by this side's role. The
                    // invitee accepts as soon as it sees the invitation, taking the start level
                    // from the game. The inviter waits for a server id, then for the invitee's
                    // acceptance, and accepts in turn. Each side moves to running when it sees the
                    // other's acceptance or RUNNING. A --MYSELF-- game starts as soon as the id is
                    // known.
                    case State.REMOTE_GAME_SETUP:
                        switch (onlineGameM.state)
                        {
                            case Game.State.INVITING:
                                if (onlineGameM.getMyRole() == Game.Role.Invitee && !myselfHasAcceptedM)
                                {
                                    initializeLevelFromStartLevel(onlineGameM.startLevel);
                                    myselfHasAcceptedM = true;
                                    msgBoxOnlineGameM.setMsg(String.Format(
                                        "Game - {1} \r\nWaiting for opponent\r\nto accept...\r\n \r\nOpponent:\r\n{0}\r\n", onlineGameM.getRemoteUserName(), dictionaryM.dictionaryName));
                                    accept();
                                }
                                else if (onlineGameM.id != NO_ID)
                                {
                                    if (settingsM.opponentName != "--MYSELF--" )
                                    {
                                            if (!myselfHasAcceptedM)
                                            {
                                                msgBoxOnlineGameM.setMsg(String.Format(
                                                    "Game - {1} \r\nWaiting for opponent\r\nto accept...\r\n \r\nOpponent:\r\n{0}\r\n", onlineGameM.getRemoteUserName(), dictionaryM.dictionaryName));
                                                myselfHasAcceptedM = true;
                                            }
                                    }
                                    else if ( !myselfHasAcceptedM)
                                    {
                                        myselfHasAcceptedM = true;
                                        changeOnlineGameToStateRunning();
                                    }
                                }
                                break;
                            case Game.State.INVITEE_ACCEPTED:
                                if (onlineGameM.getMyRole() == Game.Role.Inviter && !opponentHasAcceptedM)
                                {
                                    opponentHasAcceptedM = true;
                                    msgBoxOnlineGameM.setMsg(String.Format("Opponent has accepted!\r\nOpponent:{0}\r\n \r\n \r\n \r\n \r\n", onlineGameM.getRemoteUserName()));
                                    accept();
                                }
                                break;
                            case Game.State.INVITER_ACCEPTED:
                                if (onlineGameM.getMyRole() == Game.Role.Invitee && !opponentHasAcceptedM)
                                {
                                    opponentHasAcceptedM = true;
                                    msgBoxOnlineGameM.setMsg(String.Format("Opponent has accepted!\r\nOpponent:{0}\r\n \r\n \r\n \r\n \r\n", onlineGameM.getRemoteUserName()));
                                    changeOnlineGameToStateRunning();
                                }
                                break;
                            case Game.State.RUNNING:
                                if (onlineGameM.getMyRole() == Game.Role.Inviter)
                                {
                                    changeOnlineGameToStateRunning();
                                }
                                break;
                        }
                        break;

                    case State.ONLINE_GAME_PRE_RUNNING:
                        break;

                }
                statusMessageM.onTimer(now);
            }
        }

        /// <summary>
        /// Ends the current level once. It records the time, adds a separator to the word list,
        /// enters RUNNING_LEVEL_FINISHED, and shows the box that onTimer fills with scores and a
        /// countdown. In an online game against a real opponent, the inviter also sends the level
        /// end.
        /// </summary>
        private void changeToLevelFinished()
        {
            if (stateM != State.RUNNING_LEVEL_FINISHED)
            {
                levelFinishedTimeM = DateTime.Now;
                ++lastWordScoreIndex;
                wordScoreItems[lastWordScoreIndex % WORD_SCORE_WORD_COUNT] =
                    new WordScoreItem("", 0, WordScoreItem.Type.LEVEL, levelFinishedTimeM);
                stateM = State.RUNNING_LEVEL_FINISHED;
                // Tapping continues early only in a --MYSELF-- game; in other games the box waits
                // for the countdown or for the online game.
                msgBoxLevelFinishedM = msgBoxMgrM.showMsgBox("", "Tap here to continue", "", (x) =>
                {
                    if (stateM == State.RUNNING_LEVEL_FINISHED && onlineGameM.getRemoteUserName() == "--MYSELF--")
                    {
                        changeToStateRunning();
                    }
                });
                if (gameTypeM == GameType.Online && onlineGameM.getMyRole() == Game.Role.Inviter &&
                    settingsM.opponentName != "--MYSELF--")
                {
                    onlineGameM.sendLevelFinished();
                }
            }
        }
        //One every 7 levels, the min length of a word is increased by one 
        //      Level 1,...,7:--> length >= 2
        //      Level 8,...,14 -->    length >= 3 
        private  int getMinWordLength()
        {
            const int levelsInSteps = 7;
            // Integer division truncates toward zero, so the Easy levels -1 and 0 also get length
            // 2. Example: level 15 gives 2 + 14 / 7 = 4.
            return 2 + (levelM - 1) / levelsInSteps;
        }
        /// <summary>
        /// Seconds between row advances. The start-screen demo uses 4 s. Easy levels -1 and 0 use 9
        /// s and 8 s. From level 1 on, the seven steps repeat every seven levels. Online games
        /// against a real opponent take one second off.
        /// </summary>
        private double getLevelAdvanceInterval()
        {
            double ret = LEVEL_1_ADVANCE_INTERVAL;
            if( stateM == State.STARTUP )
            {
                ret = LEVEL_1_ADVANCE_INTERVAL - 3.0;
            }
            else
            {
                if (levelM <= 0) // Easy
                {
                    switch (levelM)
                    {
                        case -1:
                            ret = LEVEL_1_ADVANCE_INTERVAL + 2;
                            break;
                        case 0:
                            ret = LEVEL_1_ADVANCE_INTERVAL + 1;
                            break;
                    }
                }
                else
                {
                    // Maps levels 1, 8, 15 and so on to step 1, and the following levels to the
                    // next steps. Example: level 10 gives (9 % 7) + 1 = 3, which means 5 s, or 4 s
                    // online against a real opponent.
                    int level_mod_7 = ((levelM - 1) % 7) + 1;
                    switch (level_mod_7)
                    {
                        // 1,2,3,4,5,6,7,...
                        // L1,L2,...,7
                        // 7s,6,5,4.5,4,3.5,3
                        case 1:
                            ret = LEVEL_1_ADVANCE_INTERVAL;
                            break;
                        case 2:
                            ret = LEVEL_1_ADVANCE_INTERVAL - 1;
                            break;
                        case 3:
                            ret = LEVEL_1_ADVANCE_INTERVAL - 2;
                            break;
                        case 4:
                            ret = LEVEL_1_ADVANCE_INTERVAL - 2.5;
                            break;
                        case 5:
                            ret = LEVEL_1_ADVANCE_INTERVAL - 3;
                            break;
                        case 6:
                            ret = LEVEL_1_ADVANCE_INTERVAL - 3.5;
                            break;
                        case 7:
                            ret = LEVEL_1_ADVANCE_INTERVAL - 4;
                            break;
                    }
                }
                if (gameType == GameType.Online && settingsM.opponentName != "--MYSELF--" )
                {
                    ret--;
                }
            }
            return ret;
        }

        public enum AddRow
        {
            First,
            Second,
            Third,
        }
        /// <summary>
        /// Schedules the next advance and, on the inviter side, creates new rows: always one, a
        /// second when getMaxBricksInRow is 1, and all three when addThree is set. Rows in an
        /// online game whose invitee is not --MYSELF-- are sent to the online game and added when
        /// they return as RUNNING_ROW_ADDED; other rows are added directly. Against a real opponent
        /// the inviter then sends any overflowing bricks as taken and removes them locally.
        /// </summary>
        private void addOneOrTwoBrickRows(DateTime now, bool addThree )
        {
            // The schedule is based on the current remaining time rather than the previous due
            // time, so a late tick does not shorten the next interval.
            nextAdvanceSecsM = remainingSecondsM - getLevelAdvanceInterval();
            if (onlineGameM.getMyRole() == Game.Role.Inviter)
            {
                for (AddRow addRow = AddRow.First; addRow <= AddRow.Third; ++addRow)
                {
                    if (addRow == AddRow.First || (bricks.getMaxBricksInRow() == 1 && addRow == AddRow.Second) || addThree)
                    {
                        var generatedRow = bricks.generateBrickRow(dictionaryM, 
                             settingsM.opponentName != "--MYSELF--" );
                        if (gameType == GameType.Online && onlineGameM.invitee != "--MYSELF--")
                        {
                            onlineGameM.sendGeneratedRow(generatedRow);
                        }
                        else
                        {
                            bricks.addGeneratedRow(generatedRow, now);
                        }
                    }
                }
                if (onlineGameM.getMyRole() == Game.Role.Inviter && settingsM.opponentName != "--MYSELF--")
                {
                    var overflowingBricks = bricks.getOwerflowingBricks();
                    onlineGameM.sendTakenBricks(overflowingBricks, scoreM);
                    bricks.removeBricksWithMatchingIds(overflowingBricks.Select(x => x.id).ToList());
                }
            }
        }
        private void playSound(SoundIds soundId)
        {
            if (settingsM.soundIsOn)
            {
                playSoundsSubmitterM(soundId);
            }
        }

        /// <summary>
        /// Builds the game-over text for a new record. For the first second after the box appears
        /// the new record is always shown. After that it is replaced by a blank line whenever the
        /// current second is a multiple of 3, so it disappears for one second in three.
        /// </summary>
        private string updateHighScoreMsg( DateTime now, bool firstTime)
        {
            HighScoreTextState highScoreTextState = HighScoreTextState.FIRST;
            if (!firstTime && (now > msgBoxFinishedM.showMsgTime.AddSeconds(1.0))) //Update about a second efter diplayed
            {
                highScoreTextState = (now.Second % 3 == 0) ? HighScoreTextState.HIDE : HighScoreTextState.SHOW;
            }

            return String.Format("Game over!\r\n{0}Old High Score: {1}\r\n",
 (highScoreTextState != HighScoreTextState.HIDE) ?
 "New High Score: " + highScoreM.ToString() + "\r\n" : " \r\n",
 prevHighScoreM.ToString());
        }

        /// <summary>
        /// Ends the game, and only from RUNNING or RUNNING_LEVEL_FINISHED. It shows the finish box
        /// and plays a fanfare when the score matches or beats the record. The text states a win or
        /// loss against a real opponent, the plain score and record in solo play, or, when a solo
        /// score beats the record, the blinking record text, in which case the new record is also
        /// stored through settingsM. An online inviter sends the final score.
        /// </summary>
        private void changeToStateFinished()
        {
            if (stateM == State.RUNNING || stateM == State.RUNNING_LEVEL_FINISHED)
            {
                msgBoxFinishedM = msgBoxMgrM.showMsgBox("", "Tap here to continue", "",
                    (x) =>
                    {
                        // Tapping the box calls changeToStateIdle and then closes the box.
                        changeToStateIdle();
                        msgBoxMgr.closeMsgBox(msgBoxFinishedM);
                    });
                if (scoreM >= highScoreM)
                {
                    playSound(SoundIds.FANFARE_ID);
                }
                else
                {
                    playSound(SoundIds.END_SOUND_ID);
                }
				String endOfGameMsg = "";
				prevHighScoreM = highScoreM;
				if (settingsM.opponentName != "--MYSELF--") 
				{
					endOfGameMsg = String.Format ("Game over!\r\nYou {0}!\r\nYour score: {1} Opp. score: {2}\r\nYour high score: {3}\r\n",
                        scoreM > scoreOpponentM ? "won" : "lost", scoreM, scoreOpponentM, highScoreM);
				} 
				else if (scoreM <= highScoreM) 
				{
					endOfGameMsg = String.Format ("Game over!\r\nYour score: {0}\r\nHigh score: {1}\r\n", scoreM, highScoreM);
				} 
				else 
				{
					// prevHighScoreM keeps the old value so the blinking game-over text can show
					// both the new and the old high score. Other endings leave the two equal.
					prevHighScoreM = highScoreM;
					highScoreM = scoreM;
					settingsM.updateGameMaxValuesIfNeeded(highScoreM, levelM);
					endOfGameMsg = updateHighScoreMsg(DateTime.Now, true);
				}

				msgBoxFinishedM.setMsg(endOfGameMsg);

                stateM = State.FINISHED;
                finishTimeM = DateTime.Now;
                if (gameType == GameType.Online && onlineGameM.getMyRole() == Game.Role.Inviter)
                {
                    onlineGameM.sendFinished(scoreM);
                }
            }
        }
        private void showShareDlgIfShareClicked( WcMsgBox.Result touchResult )
        {
        }

        /// <summary>
        /// Handles one touch and returns the brick it selected, or null. In every state, message
        /// boxes see the touch first, the activity time is refreshed, and the sound toggle is
        /// checked; everything else depends on the state.
        /// </summary>
        public Brick onTouch(Rectangle sceneRect, Point point, DateTime now)
        {
            lock (this)
            {
                msgBoxMgrM.onTouch(point, getMessageRect(sceneRect), getBtnEmSize(sceneRect));
                lastActivityTimeM = now;
                // This check comes before the state switch, so sound can be toggled in any state,
                // including setup screens where no icon is drawn.
                if (getSoundOnOffRect(sceneRect, true).Contains(point))
                {
                    settingsM.soundIsOn = !settingsM.soundIsOn;
                }

                Brick brick = null;
                switch (stateM)
                {
                    case State.FINISHED:
                        if (getBtnRect(sceneRect, 0).Contains(point))
                        {
                            showShareDialogSubmitterM("Share WordCliq result",
                                String.Format("WordCliq - {0} - {1}\r\n\r\nI just got {2} points!\r\n\r\n{3}",
                                  settingsM.dictionaryName,
                                  settingsM.startLevel,
                                  scoreM,
                                  settingsM.serverUri));
                        }
                        break;
                    case State.RUNNING_PAUSED:
                        // Resuming requires a touch on the play icon and the 30-second minimum to
                        // be over. The clock reference moves to now so the paused time is not
                        // subtracted, and the letters are reshuffled before play continues.
                        if (getGameRunPauseRect(sceneRect, true).Contains(point) &&
                            getPausedGamePlaySecsLeft() == 0)
                        {
                            lastStateRunningTimeM = now;
                            bricks.randomizeLetters(dictionaryM);
                            stateM = State.RUNNING;
                        }
                        break;
                    case State.RUNNING:
                        // The pause icon works only in --MYSELF-- games. Otherwise a touch on
                        // button 0 submits the selection, and a touch anywhere below the top strip
                        // selects a brick, which is also reported online against a real opponent.
                        if (getGameRunPauseRect(sceneRect, true).Contains(point) &&
                            settingsM.opponentName == "--MYSELF--")
                        {
                            changeToStatePaused(now);
                        }
                        else
                        {
                            if (getBtnRect(sceneRect, 0).Contains(point))
                            {
                                createWord();
                            }
                            else if (!getHideTopRect(sceneRect).Contains(point))
                            {
                                brick = bricks.selectBrickAt(sceneRect, point);
                                if (brick != null && gameType == GameType.Online && onlineGameM.getRemoteUserName() != "--MYSELF--")
                                {
                                    onlineGameM.sendSelectedBrick(brick);
                                }
                            }
                        }
                        break;
                    case State.SETUP_GAME_LOGON:
                        // Both setup buttons check the flag, so after one of them is pressed
                        // neither responds until the flag is set back.
                        if (getBtnRect(sceneRect, 0).Contains(point) && setupGameBtnPlayLogonEnabledM)
                        {
                            setupGameBtnPlayLogonEnabledM = false;
                            btnClickedSubmitterM(BtnType.Logon);
                        }
                        if (getBtnRect(sceneRect, 1).Contains(point) && setupGameBtnPlayLogonEnabledM)
                        {
                            stateM = State.SETUP_GAME_REGISTER;
                            btnClickedSubmitterM(BtnType.Register);                                        
                        }
                        break;
                    case State.SETUP_GAME:
                        if (getBtnRect(sceneRect, 0).Contains(point) && setupGameBtnPlayLogonEnabledM)
                        {
                            setupGameBtnPlayLogonEnabledM = false;
                            btnClickedSubmitterM(BtnType.Play);                                        
                        }
                        if (getBtnRect(sceneRect, 1).Contains(point) && setupGameBtnPlayLogonEnabledM)
                        {
                            stateM = State.SETUP_GAME_HELP;
                            
                            btnClickedSubmitterM(BtnType.Help);                                        
                        }
                        break;

                    case State.STARTUP:
                        if (getBtnRect(sceneRect, 0).Contains(point))
                        {
                            changeToStateSetupGameLogon(GameType.Offline);
                        }
                        if (getBtnRect(sceneRect, 1).Contains(point))
                        {
                            changeToStateSetupGameLogon(GameType.Online);
                        }
                        break;
                    case State.IDLE:
                        if (getBtnRect(sceneRect, 0).Contains(point))
                        {
                            // Replaying an online game needs a new logon, which runs on a
                            // thread-pool worker so the touch returns at once; IDLE_LOGON_STARTED
                            // ignores touches in the meantime. On success the game goes to
                            // SETUP_GAME and starts; on failure it goes to ERROR.
                            if (gameType == GameType.Online)
                            {
                                stateM = State.IDLE_LOGON_STARTED;
                                ThreadPool.QueueUserWorkItem(
                                    (x) =>
                                    {
                                        var msgBoxLogon = msgBoxMgrM.showMsgBox("Logon in progress...", "", "", null);

                                        var result = logonAndStartMsgHandler();
                                        if (result)
                                        {
                                            stateM = State.SETUP_GAME;
                                            changeToStateRunning();
                                        }
                                        else
                                        {
                                            changeToStateError("Failed to logon!", false);
                                        }
                                        msgBoxMgr.closeMsgBox(msgBoxLogon);
                                    });

                            }
                            else
                            {
                                stateM = State.SETUP_GAME;
                                changeToStateRunning();
                            }
                        }
                        if (getBtnRect(sceneRect, 1).Contains(point))
                        {
                            stateM = State.IDLE_CHECKING_HIGH_SCORE;
                        }
                        break;
                    case State.IDLE_LOGON_STARTED:
                        break;
                    case State.RUNNING_LEVEL_FINISHED:
                        break;
                }
                return brick;
            }
        }
        /// <summary>
        /// From RUNNING_LEVEL_FINISHED the next level is started first and then paused; otherwise
        /// only a running game is paused. This player's selections are dropped, and the box field
        /// is cleared so onTimer shows a fresh paused box.
        /// </summary>
        private void changeToStatePaused(DateTime now)
        {
            if (stateM == State.RUNNING_LEVEL_FINISHED)
            {
                changeToStateRunning();
            }
            if (stateM == State.RUNNING)
            {
                pauseTimeM = now;
                bricks.unselectAll(Brick.Selector.Me);
                stateM = State.RUNNING_PAUSED;
                msgBoxPausedM = null;
            }
        }
        /// <summary>
        /// Stops the web message handler and, unless the game is already idle, counts down the
        /// rating reminder. When the reminder reaches zero the rating box is shown and the state is
        /// left unchanged; tapping the box closes the first open box, calls
        /// decrementAndStoreTimesLeftToRate(true) and raises onRateGameSubmitterM. Otherwise the
        /// state becomes IDLE.
        /// </summary>
        public void changeToStateIdle()
        {
            webTalker.stopMessageHandler();

            if (stateM != State.IDLE)
            {
                settingsM.decrementAndStoreTimesLeftToRate(false);
                if (settingsM.timesLeftToRate == 0)
                {
                    msgBoxMgrM.showMsgBox(
                        "Please take a moment\r\nto rate Wordcliq on:\r\n \r\nplay.google.com:\r\n",
                        "Tap here to continue!", "", (x) =>
                        {
                            msgBoxMgrM.closeMsgBox(msgBoxMgrM.wcMsgBoxes.First());
                            settingsM.decrementAndStoreTimesLeftToRate(true);
                            onRateGameSubmitterM();
                        });
                }
                else
                {
                    stateM = State.IDLE;
                }
            }
        }
        /// <summary>
        /// From the registration screen, returns to the logon screen by way of changeToStateSetup,
        /// which also resets the version text flag and the status mode.
        /// </summary>
        public void changeToStateSetupLogon()
        {
            if (stateM == State.SETUP_GAME_REGISTER)
            {
                changeToStateSetup();
                stateM = State.SETUP_GAME_LOGON;
            }
        }
        /// <summary>
        /// Moves to SETUP_GAME from the start, idle, logon, help and registration screens, marks
        /// the version text for redrawing, and switches the status message to its setup mode. All
        /// other states are left alone.
        /// </summary>
        public void changeToStateSetup()
        {
            switch (stateM)
            {
                case State.STARTUP:
                case State.IDLE:
                case State.SETUP_GAME_LOGON:
                case State.SETUP_GAME_HELP:
                case State.SETUP_GAME_REGISTER:
                    hasRenderedVersionOnCachedBgM = false;
                    stateM = State.SETUP_GAME;
                    statusMessageM.messageState = StatusMessage.MessageState.SETUP;
                    break;
                case State.IDLE_LOGON_STARTED:
                case State.SETUP_GAME:
                    break;
                default:
                    break;
            }
        }
        public enum Key
        {
            Space,
            Enter,
            None,
        };
        /// <summary>
        /// Space or Enter acts like the main button: it submits a word while running, leaves the
        /// start screen for offline logon, or presses Play in setup. The return value tells whether
        /// the key is handled; with onlyTestIfHandled the same answer is given without acting.
        /// </summary>
        public bool onKeyUp(Key key, bool onlyTestIfHandled = false)
        {
            bool ret = false;
            if (key == Key.Space || key == Key.Enter)
            {
                switch (stateM)
                {
                    case State.IDLE:
                    case State.IDLE_LOGON_STARTED:
                    case State.SETUP_GAME_LOGON:
                        break;
                    case State.RUNNING:
                        if (!onlyTestIfHandled)
                            lock (this)
                                createWord();
                        ret = true;
                        break;
                    case State.STARTUP:
                        if (!onlyTestIfHandled)
                        {
                            gameTypeM = GameType.Offline;
                            stateM = State.SETUP_GAME_LOGON;
                        }
                        ret = true;
                        break;
                    case State.SETUP_GAME:
                        if (!onlyTestIfHandled)
                        {
                            setupGameBtnPlayLogonEnabledM = false;
                            btnClickedSubmitterM(BtnType.Play);
                        }
                        ret = true;
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Submits the bricks this player has selected; an empty selection does nothing. Every
        /// attempt is logged in the word list as not in the dictionary, shorter than
        /// getMinWordLength, already used this level, or scored. A scored word adds
        /// bricks.calculateScore to both the game and level scores, removes the bricks and, online
        /// against a real opponent, sends them with the new total. Any failure plays the error
        /// sound and clears the selection, and online the opponent is told about it.
        /// </summary>
        public void createWord()
        {
            if (stateM == State.RUNNING)
            {
                var result = bricks.getSelectedBricks(Brick.Selector.Me);
                if (result.Count > 0)
                {
                    bool success = false;
                    string word = "";
                    if (selectedBricksMakesAllowedWord(result, ref word))
                    {
                        if (word.Length < getMinWordLength())
                        {
                            // Incrementing before taking the modulo keeps lastWordScoreIndex on
                            // the newest entry.
                            wordScoreItems[++lastWordScoreIndex % WORD_SCORE_WORD_COUNT] = new WordScoreItem(word, 0, WordScoreItem.Type.WORD_SHORT, DateTime.Now);
                        }
                        else if (usedWordsM.ContainsKey(word))
                        {
                            statusMessageM.updateWordTaken(word, 0, true);
                            wordScoreItems[++lastWordScoreIndex % WORD_SCORE_WORD_COUNT] = new WordScoreItem(word, 0, WordScoreItem.Type.WORD_USED, DateTime.Now);
                        }
                        else
                        {
                            success = true;
                            usedWordsM.Add(word, true /*dummy*/); // No meaning
                            playSound(SoundIds.WORD_ID);
                            bool word_x2 = false;
                            int wordScore = bricks.calculateScore(out word_x2);
                            scoreM += wordScore;
                            levelScoreM += wordScore;
                            statusMessageM.updateWordTaken(word, wordScore, false);
                            wordScoreItems[++lastWordScoreIndex % WORD_SCORE_WORD_COUNT] = new WordScoreItem(word, wordScore,
                                word_x2 ? WordScoreItem.Type.WORD_X2 : WordScoreItem.Type.WORD, DateTime.Now);
                            bricks.removeBricksWithMatchingIds(result.Select(x => x.id).ToList());
                            if (gameTypeM == GameType.Online && settingsM.opponentName != "--MYSELF--")
                            {
                                onlineGameM.sendTakenBricks(result, scoreM);

                            }
                        }
                    }
                    else
                    {
                        wordScoreItems[++lastWordScoreIndex % WORD_SCORE_WORD_COUNT] = new WordScoreItem(word, 0, WordScoreItem.Type.WORD_WRONG, DateTime.Now);
                    }
                    if (!success)
                    {
                        playSound(SoundIds.NO_WORD_ID);
                        bricks.unselectAll(Brick.Selector.Me);
                        if (gameTypeM == GameType.Online && settingsM.opponentName != "--MYSELF--")
                            onlineGameM.sendBricksUnselected(result);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the word in selection order from the lowercased first character of each letter
        /// brick and asks the dictionary; a non-empty result counts as found. The word is returned
        /// even when it is not found, so the caller can log it.
        /// </summary>
        private bool selectedBricksMakesAllowedWord(List<Brick> selectedBricks, ref String word)
        {
            int wordLength = 0;
            foreach (Brick brick in selectedBricks)
            {
                // Only CHAR bricks add letters. Other selected brick types are ignored, so the
                // word can be shorter than the selection.
                wordLength += (brick.type == Brick.Type.CHAR ? 1 : 0);
            }
            char[] letters = new char[wordLength];
            int j = 0;
            foreach (Brick brick in selectedBricks)
            {
                if (brick.type == Brick.Type.CHAR)
                    letters[j++] = char.ToLower(brick.getValue()[0]);
            }
            word = new string(letters);
            var matchString = dictionaryM.containsWord(word);
            return matchString.Length > 0;
        }

        /// <summary>
        /// Counts the level clock down by the time since the last call, never below zero, and only
        /// in RUNNING and STARTUP. Example: 59.5 s remaining with 0.2 s since the last tick gives
        /// 59.3 s.
        /// </summary>
        private void updateRemainingSeconds(DateTime now)
        {
            if (stateM == State.RUNNING || stateM == State.STARTUP)
            {
                remainingSecondsM = Math.Max(0.0, remainingSecondsM - (now - lastStateRunningTimeM).TotalSeconds);
                lastStateRunningTimeM = now;
            }
        }

        /// <summary>
        /// Always offers --MYSELF--. In an online game, unless the list is limited to offline
        /// opponents, it adds --ANYONE-- and every user the server lists except the current user.
        /// </summary>
        public List<String> getAvailableOpponents(bool onlyOfflineOpponents = false)
        {
            List<String> ret = new List<string>();
            ret.Add("--MYSELF--");
            if (gameTypeM == GameType.Online && !onlyOfflineOpponents)
            {
                ret.Add("--ANYONE--");
                var users = new Users();
                webTalkerM.getOnlineUsersFromWordClickWeb(users);
                ret.AddRange(users.users.Where(x => x.userName != settingsM.username).Select(x => x.userName).ToList());
            }
            return ret;
        }

        /// <summary>
        /// Acts only in REMOTE_GAME_SETUP. It shows the waiting box once (tapping it cancels the
        /// game), resets the handshake flags and the Game with the current settings, and then sends
        /// the invitation.
        /// </summary>
        private void invite()
        {
            if (stateM == State.REMOTE_GAME_SETUP)
            {
                if (msgBoxOnlineGameM == null)
                {
                    msgBoxOnlineGameM = msgBoxMgrM.showMsgBox("Waiting for server\r\nto accept game\r\n", "Tap here to cancel.", "", (x) =>
                                                  {
                                                      msgBoxMgrM.closeMsgBox(msgBoxOnlineGameM);
                                                      changeToStateCanceled("", false);
                                                  });
                }
                myselfHasAcceptedM = false;
                opponentHasAcceptedM = false;
                onlineGameM.reset(settingsM.username, settingsM.opponentName, settingsM.dictionaryName, settingsM.startLevel);
                onlineGameM.invite();
            }
        }

        /// <summary>
        /// Cancels the game unless it is already canceled or finished. The box shows the first
        /// three non-empty lines of message, padded with blank lines so there are always three.
        /// Example: "A\r\nB" shows A, B and a blank line. In an online game, a cancel that did not
        /// come from the server is sent to it.
        /// </summary>
        public void changeToStateCanceled(String message, bool comesFromServer)
        {
            lock (this)
            {
                if (stateM != State.CANCELED && stateM != State.FINISHED)
                {
                    var lines = new String[] { " \r\n", " \r\n",  " \r\n" };
                    if (message.Length > 0)
                    {
                        String[] messageLines = message.Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < messageLines.Length && i < lines.Length; ++i)
                        {
                            lines[i] = messageLines[i] + "\r\n";
                        }
                    }
                    msgBoxCanceledM = msgBoxMgrM.showMsgBox(
                        "Game was canceled!\r\n \r\n" + lines[0] + lines[1] + lines[2],
                        "Tap here to continue.", "", (x) => { msgBoxMgr.closeMsgBox(msgBoxCanceledM); changeToStateIdle(); });
                    stateM = State.CANCELED;
                    finishTimeM = DateTime.Now;
                    if (gameType == GameType.Online && !comesFromServer)
                    {
                        onlineGameM.cancel();
                    }
                }
            }
        }
        private void accept()
        {
            onlineGameM.accept();
        }

        private void changeOnlineGameToStateRunning()
        {
            if (stateM == State.REMOTE_GAME_SETUP)
            {
                playSound(SoundIds.WORD_ID);
                if (gameTypeM == GameType.Online && onlineGameM.getMyRole() == Game.Role.Invitee)
                {
                    onlineGameM.run();
                    stateM = State.ONLINE_GAME_PRE_RUNNING;
                    changeToStateRunning();
                }
                else
                {
                    stateM = State.ONLINE_GAME_PRE_RUNNING;
                    changeToStateRunning();
                }
            }
        }

        /// <summary>
        /// Applies changes reported by the online Game. This player's own selections and taken
        /// bricks come back as well and are skipped by comparing usernames. New rows, level ends,
        /// cancels and errors apply on both sides, while the invitee also takes its final scores
        /// and its next-level start from here.
        /// </summary>
        private void gameChangedSubscriber(Game game, bool comesFromServer)
        {
            lock (this)
            {
                switch (game.state)
                {
                    case Game.State.FINISHED:
                        if (onlineGameM.getMyRole() == Game.Role.Invitee)
                        {
                            scoreM = onlineGameM.getMyScore();
                            scoreOpponentM = onlineGameM.getOpponentScore();
                            changeToStateFinished();
                        }
                        break;
                    case Game.State.RUNNING:
                        if (onlineGameM.getMyRole() == Game.Role.Invitee && stateM == State.RUNNING_LEVEL_FINISHED)
                        {
                            changeToStateRunning();
                        }
                        break;
                    case Game.State.RUNNING_BRICK_SELECTED:
                        if (game.username != settingsM.username)
                        {
                            var index = game.bricks.First();
                            bricks.selectBrick(index.id, index.isSelectedByMe(), Brick.Selector.Opponent);
                            lastActivityTimeM = DateTime.Now;
                        }
                        break;
                    case Game.State.RUNNING_BRICKS_UNSELECTED:
                        if (game.username != settingsM.username)
                        {
                            foreach (var brick in game.bricks)
                            {
                                bricks.selectBrick(brick.id, false, Brick.Selector.Opponent);
                            }
                        }
                        break;
                    case Game.State.RUNNING_BRICKS_TAKEN:
                        if (game.username != settingsM.username)
                        {
                            bricks.removeBricksWithMatchingIds(game.bricks.Select(x => x.id).ToList());
                            scoreOpponentM = onlineGameM.getOpponentScore();
                        }
                        break;
                    case Game.State.RUNNING_ROW_ADDED:
                        bricks.addGeneratedRow(game.bricks, DateTime.Now);
                        break;
                    case Game.State.RUNNING_LEVEL_FINISHED:
                        {
                            changeToLevelFinished();
                        }
                        break;
                    case Game.State.CANCELED:
                        changeToStateCanceled(game.message, comesFromServer);
                        break;
                    case Game.State.ERROR:
                        changeToStateError(game.message, comesFromServer);
                        break;
                }
            }
        }
        /// <summary>
        /// Enters ERROR once: it shows the wrapped error text in a box whose tap calls
        /// changeToStateIdle, and passes the error to the online Game.
        /// </summary>
        private void changeToStateError(string error, bool comesFromServer)
        {
            if (stateM != State.ERROR)
            {
                string showError = "An error occured:\r\n" + WcMsgBox.s_splitStrToFit(error, 4);
                msgBoxMgrM.showMsgBox(
                    showError,
                    "Tap here to continue.", "", (x) => { msgBoxMgrM.closeMsgBox(msgBoxMgrM.wcMsgBoxes.First()); changeToStateIdle(); });
                stateM = State.ERROR;
                finishTimeM = DateTime.Now;
                onlineGameM.changeToStateError(error, comesFromServer);
            }
        }
        /// <summary>
        /// Basis for the score bar's share; the caller checks for zero before dividing.
        /// </summary>
        private int getTotalScore()
        {
            return scoreM + scoreOpponentM;
        }

		/// <summary>
		/// Releases everything once. Message boxes go first; then a game still in handshake,
		/// running, level-finished or paused is canceled, and all images, caches, the dictionary,
		/// the bricks and the web client are disposed. The event handlers are removed with new
		/// delegate instances, which works because delegate removal matches by target and method.
		/// </summary>
		public void Dispose()
		{
			if (!disposedM)
            {
				disposedM = true;
				msgBoxMgrM.Dispose();
                lock (this)
                {
                    switch (stateM)
                    {
                        case State.REMOTE_GAME_SETUP:
                        case State.RUNNING:
                        case State.RUNNING_LEVEL_FINISHED:
                        case State.RUNNING_PAUSED:
                            changeToStateCanceled( "", false );
                            break;
                    }

					if (soundOnImage != null){
						soundOnImage.Dispose();					
						soundOnImage = null;
					}
					if (soundOffImage != null){
						soundOffImage.Dispose();					
						soundOffImage = null;
					}
					if (gamePauseImage != null){
						gamePauseImage.Dispose();					
						gamePauseImage = null;
					}
					if (gamePlayImageM != null){
						gamePlayImageM.Dispose();					
						gamePlayImageM = null;
					}
                    if (cachedStatusMessageBitmapM != null)
                    {
                        cachedStatusMessageBitmapM.Dispose();
                        cachedStatusMessageBitmapM = null;
                    }

                    for (int i = 0; i < bmpDbgM.Length; ++i)
                    {
                        if (bmpDbgM[i] != null)
                            bmpDbgM[i].Dispose();
                    }

                    onlineGameM.gameChangedSubmitter -= new Game.GameChangedSubmitter(gameChangedSubscriber);
                    webTalkerM.errorSubmitterM -= new WebTalker.ErrorSubmitter(webTalker_errorSubscriber);

                    if (dictionaryM != null)
                    {
                        dictionaryM.Dispose();
                        dictionaryM = null;
                    }

                    if (highScoreImagesM != null)
                    {
						for( int i = 0; i < highScoreImagesM.Length; i++ ){
							highScoreImagesM[i].Dispose();
						}
						highScoreImagesM = null;
                    }


                    if (backgroundImageM != null)
                    {
                        backgroundImageM.Dispose();
                        backgroundImageM = null;
                    }
                    if (cachedBgM != null)
                    {
                        cachedBgM.Dispose();
                        cachedBgM = null;
                    }
                    if (cleanCachedBgM != null)
                    {
                        cleanCachedBgM.Dispose();
                        cleanCachedBgM = null;
                    }
                    if (bricks != null)
                    {
                        bricks.Dispose();
                    }

                    if (gamePlayPauseBitmapsCacheM != null)
                    {
                        foreach (var bmp in gamePlayPauseBitmapsCacheM)
                        {
                            if (bmp != null)
                            {
                                bmp.Dispose();
                            }
                        }
                    }
                    if (soundBitmapsCacheM != null)
                    {
                        foreach (var bmp in soundBitmapsCacheM)
                        {
                            if (bmp != null)
                            {
                                bmp.Dispose();
                            }
                        }
                        soundBitmapsCacheM = null;
                    }
                    if (btnCacheM != null)
                    {
                        foreach (var btnCache in btnCacheM)
                        {
                            if (btnCache.bitmap != null)
                            {
                                btnCache.bitmap.Dispose();
                            }
                        }
                    }
					if (webTalkerM != null) {
                        webTalkerM.Dispose ();
                        webTalkerM = null;
					}
                }
            }            
        }

        bool disposedM = false;
        WcMsgBox msgBoxPausedM = null;
        WcMsgBox msgBoxLevelFinishedM = null;
        WcMsgBox msgBoxFinishedM = null;
        WcMsgBox msgBoxOnlineGameM = null;
        WcMsgBox msgBoxCanceledM = null;

        public System.Drawing.Image backgroundImage
        {
            get { return backgroundImageM; }
            set { backgroundImageM = value; }
        }

        /// <summary>
        /// Logs on synchronously and starts the message handler on success; on failure it shows the
        /// WebTalker error in a box. The setup buttons are re-enabled either way.
        /// </summary>
        public bool logonAndStartMsgHandler()
        {
            var result = webTalkerM.logon();
            if (result)
            {
                webTalkerM.startMessageHandler();
            }
            else
            {
                string showError = "Login failed!\r\n \r\n" + WcMsgBox.s_splitStrToFit(webTalker.lastError, 4);
                msgBoxMgr.showMsgBox(
                    showError,
                    "Tap here to continue.", "", (x) => { msgBoxMgrM.closeMsgBox(msgBoxMgrM.wcMsgBoxes.First()); });
            }
            setupGameBtnPlayLogonEnabledM = true;
            return result;
        }
        /// <summary>
        /// The path is appended directly, so serverUri must already end with a separator; the same
        /// holds for the other two URL builders.
        /// </summary>
        public String getWebRegisterUrl()
        {
            return settingsM.serverUri + "Account/Register";
        }
        public String getWebPrivacyPolicyUrl()
        {
            return settingsM.serverUri + "Home/PrivacyPolicy";
        }
        /// <summary>
        /// Points to the score page for the loaded dictionary and any user, in the form serverUri +
        /// "Score?dict=&lt;name&gt;&amp;user=--ANYONE--".
        /// </summary>
        public String getUserHighScoreUrl()
        {
            string dictStr = string.Format("?dict={0}", dictionaryM.dictionaryName );

            string userStr = string.Format("&user={0}", "--ANYONE--");

            return String.Format("{0}Score{1}{2}", settingsM.serverUri, dictStr, userStr);
        }
        /// <summary>
        /// Returns to the start screen with an empty board, a restarted demo and a fresh 60-second
        /// demo clock.
        /// </summary>
        public void changeToStateStartup()
        {
            hasRenderedVersionOnCachedBgM = false;
            stateM = State.STARTUP;
            bricks.clear();
            demoMgrM.reset();

            lastStateRunningTimeM = DateTime.Now;
            nextAdvanceSecsM = LEVEL_SECONDS;
            remainingSecondsM = LEVEL_SECONDS;
        }

        /// <summary>
        /// 50 ms while bricks move (start-screen demo and running game), 200 ms otherwise.
        /// </summary>
        public TimeSpan getAdvicedRenderInterval()
        {
            TimeSpan ret;
            switch (stateM)
            {
                case State.STARTUP:
                case State.RUNNING:
                    ret = TimeSpan.FromMilliseconds(50.0);
                    break;
                default:
                    ret = TimeSpan.FromMilliseconds(200.0);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Forwards to Bricks without checking the state.
        /// </summary>
        internal int selectRandomDemoBrick(char brickLetter, int reqIndex = -1)
        {
            return bricks.selectRandomBrick(brickLetter, reqIndex);
        }

        internal void removeDemoBricks(List<int> ids)
        {
            bricks.removeBricksWithMatchingIds(ids);
        }

        /// <summary>
        /// Updates both the settings and the WebTalker, so the next logon uses the new credentials.
        /// </summary>
        public void setCredentials(string username, string password)
        {
            settingsM.setCredentials(username, password);
            webTalkerM.setUsernamePassword(username, password);
        }

        private static char[] versionStrSplitCharM = new char[] { '.' };
        /// <summary>
        /// Label for a toggle driven by settingsM.pushDisabled.
        /// </summary>
        public string getBtnDuelEnabledStr()
        {
            if (!settingsM.pushDisabled)
                return "Enabled (Click to disable)";
            else
                return "Disabled (Click to enable)";
        }

        /// <summary>
        /// Valid only on the start screen; any other state throws.
        /// </summary>
        public void changeToStateSetupGameLogon(GameType gameType)
        {
            switch (stateM)
            {
                case State.STARTUP:
                    gameTypeM = gameType;
                    stateM = State.SETUP_GAME_LOGON;
                    break;
                default:
                    throw new Exception("must be in state.STARTUP");
            }
        }
    }
}
