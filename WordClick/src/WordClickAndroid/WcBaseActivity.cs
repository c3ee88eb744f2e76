/*
 * Hosts the game on Android. On creation it loads saved settings from shared preferences,
 * registers the dictionaries, builds the WordClick model with decoded images and firework frames,
 * loads sounds and shows a MainView. The model calls back through events for button clicks,
 * sounds, sharing, rating and control visibility, and this activity subscribes to them in
 * OnCreate. Settings changes come back through the settings event and are written to preferences.
 * The Back key closes the open overlay view first and only then changes the model's state.
 */
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Google.Ads;
using PushSharp.ClientSample.MonoForAndroid;
using WordClick.Model;
using WordClick.Shared;

namespace WordClickAndroid {
  public class WcBaseActivity : Activity {

    /// <summary>
    /// Content view created in OnCreate; Back handling and the Post-based subscribers reach the
    /// child views through it.
    /// </summary>
    private MainView mainViewM;
    private WordClick.Model.WordClick wordClickM;
    private Settings settingsM;
    private float maxVolumeM;
    private AudioManager audioManagerM;
    public SoundPool soundPoolM;
    /// <summary>
    /// Sound pool playback volume in 0..1. It starts at the system music ratio and is then changed
    /// only by the volume keys in DispatchKeyEvent.
    /// </summary>
    private float volumeM;
    /// <summary>
    /// Sample ids returned by SoundPool.Load in prepareAudio; playSound maps the model's sound ids
    /// onto these.
    /// </summary>
    public int FANFARE_ID, WORD_ID, NO_WORD_ID, END_SOUND_ID;
    public PushHandlerService myPushHandlerServiceM;
    public const string INTENT_FROM_PUSH_SERVICE_MESSAGE = "PushService.RECEIVE";
    public const int AdViewId = 666;
    public const int MidViewId = 667;

    public WordClick.Model.WordClick wordClick {
      get { return wordClickM; }
    }

    public Settings settings {
      get { return settingsM; }
    }

    /// <summary>
    /// Opened first in OnCreate; every settings read and write below goes through it.
    /// </summary>
    public ISharedPreferences sharedPreferences { get; private set; }

    /// <summary>
    /// Detaches the click, share and rate handlers, then disposes the model and frees the sound
    /// pool.
    /// </summary>
    protected override void OnDestroy() {
      wordClickM.btnClickedSubmitterM -= new WordClick.Model.WordClick.BtnClickedSubmitter(btnClickedSubScriber);
      wordClickM.showShareDialogSubmitterM -= showShareDialog;
      wordClickM.onRateGameSubmitterM -= onRateGameSubscriber;
      if (wordClickM != null) {
        wordClickM.Dispose();
        wordClickM=null;
        soundPoolM.Release();
        soundPoolM.Dispose();
      }
      base.OnDestroy();
    }

    protected override void OnPause() {
      base.OnPause();
      // Hands the model the moment the activity left the foreground.
      wordClickM.onPause(System.DateTime.Now);
    }

    private MyApplication GetMyApplication() {
      return (MyApplication)Application;
    }

    /// <summary>
    /// Raised by the model's rate event; opens the store details page for the game's package
    /// through a view intent.
    /// </summary>
    private void onRateGameSubscriber() {
      Intent intent = new Intent(Intent.ActionView);
      intent.SetData(Uri.Parse("market://details?id=com.example.wordgame.free"));
      StartActivity(intent);
    }

    protected override void OnCreate(Bundle bundle) {

      // Window features must be requested before any content view is set, so this comes first.
      RequestWindowFeature(WindowFeatures.NoTitle);
      base.OnCreate(bundle);

      // Private-mode (0) preferences file named after the package; it must exist before
      // createAndReadSettings and handleVersionChange read it.
      sharedPreferences = GetSharedPreferences(BaseContext.PackageName + "_preferences", 0);
      createAndReadSettings();
      // From here on, every settings change is persisted by writeSettingsToSharedPreferences.
      settings.settingsChangedSubmitterM += this.writeSettingsToSharedPreferences;

      // Each dictionary gets a path in the app's files directory plus inStreamCreationSubscriber,
      // which opens its compressed asset.
      Dictionary.s_DictInfos = new DictInfo[]
                                 {
                                       new DictInfo("Swedish", this.GetFileStreamPath("Swedish.Dictionary").AbsolutePath, inStreamCreationSubscriber),
                                       new DictInfo("English", this.GetFileStreamPath("English.Dictionary").AbsolutePath, inStreamCreationSubscriber),
                                       new DictInfo("German", this.GetFileStreamPath("German.Dictionary").AbsolutePath, inStreamCreationSubscriber),
                                       new DictInfo("Spanish", this.GetFileStreamPath("Spanish.Dictionary").AbsolutePath, inStreamCreationSubscriber)
                                  };

      PackageInfo packageInfo = this.PackageManager.GetPackageInfo(this.PackageName, 0);
      handleVersionChange(packageInfo.VersionCode);

      System.Drawing.Image titleImage = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.wordclick_title));
      // The model must exist before the image assignments, prepareAudio's subscription and the
      // MainView below.
      wordClickM = new WordClick.Model.WordClick(settings, titleImage);

      // sounds
      wordClickM.soundOffImage = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.sound_off));
      wordClickM.soundOnImage = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.sound_on));

      // pause
      wordClickM.gamePauseImage = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.pause));
      wordClickM.gamePlayImage = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.play));

      // stop button
      WcMsgBoxMgr.s_stopImageM = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.stop));

      // bricks
      wordClickM.bricks.greenButton = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.green_button));
      wordClickM.bricks.lightBlueButton = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.lightblue_button));
      wordClickM.bricks.lightGreyButton = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.lightgrey_button));
      wordClickM.bricks.lightRedButton = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.lightred_button));
      wordClickM.bricks.redButton = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.red_button));
      wordClickM.bricks.yellowButton = new System.Drawing.Image(BitmapFactory.DecodeResource(Resources, Resource.Drawable.yellow_button));

      // high score movie
      byte[] buffer = new byte[41212];
      // Only the bytes one Read call actually returned (byteCount) are handed to the decoder, not
      // the whole buffer.
      using (var stream = Assets.Open("animatedfireworksgif-12.gif", Access.Random)) {
        int byteCount = stream.Read(buffer, 0, buffer.Length);
        wordClickM.highScoreImagesM = generateHighScoreMovieBitmaps(buffer, byteCount);
      }

      // Must run after the model exists, because it subscribes playSound to the model's sound
      // event.
      prepareAudio();

      wordClickM.btnClickedSubmitterM += new WordClick.Model.WordClick.BtnClickedSubmitter(btnClickedSubScriber);
      wordClickM.onRateGameSubmitterM += onRateGameSubscriber;
      wordClickM.msgBoxMgr.showCtrlsSubmitterM += new WcMsgBoxMgr.ShowCtrlsSubmitter(showCtrlsSubscriber);

      wordClickM.showShareDialogSubmitterM += showShareDialog;

      // Built once all model images and handlers are set; the ad view is added after the view
      // becomes the content.
      mainViewM = new MainView(this, wordClickM, settingsM);
      SetContentView(mainViewM);
      mainViewM.addAdView();

      PushSharp.Client.PushClient.Register(this, PushHandlerBroadcastReceiver.SENDER_IDS);

    }

    /// <summary>
    /// Wraps a plain-text send intent in a chooser titled with title, so the user picks the target
    /// app.
    /// </summary>
    public void showShareDialog(string title, string content) {
      // See http://developer.android.com/reference/android/content/Intent.html#ACTION_SEND
      Intent sendIntent = new Intent(Intent.ActionSend);
      sendIntent.SetType("text/plain");
      sendIntent.PutExtra(Intent.ExtraText, content);
      StartActivity(Intent.CreateChooser(sendIntent, title));
    }

    private void showCtrlsSubscriber(bool show) {
      // Post queues the work onto the view's UI thread. Only views that are currently open
      // (non-null) get the visibility change.
      mainViewM.Post(() => {
        if (mainViewM.settingsViewM != null) {
          mainViewM.settingsViewM.showCtrls(show);
        }
        if (mainViewM.logonViewM != null) {
          mainViewM.logonViewM.showCtrls(show);
        }
        if (mainViewM.duelViewM != null) {
          mainViewM.duelViewM.showCtrls(show);
        }
      });
    }

    /// <summary>
    /// Forwards a model button press to the matching handler of the open view, passing null sender
    /// and args. Each branch expects its view to exist.
    /// </summary>
    private void btnClickedSubScriber(WordClick.Model.WordClick.BtnType btnType) {
      mainViewM.Post(() => {
        if (btnType == WordClick.Model.WordClick.BtnType.Invite) {
          mainViewM.duelViewM.onButtonInvite(null, null);
        }
        if (btnType == WordClick.Model.WordClick.BtnType.Play) {
          mainViewM.settingsViewM.onPlayButtonClicked(null, null);
        }
        if (btnType == WordClick.Model.WordClick.BtnType.Help) {
          mainViewM.settingsViewM.createHelpView();
        }
        if (btnType == WordClick.Model.WordClick.BtnType.Logon) {
          mainViewM.logonViewM.onLogonClicked(null, null);
        }
        if (btnType == WordClick.Model.WordClick.BtnType.Register) {
          mainViewM.logonViewM.onRegisterClicked(null, null);
        }
      });
    }

    /// <summary>
    /// Volume keys change only the app's own volumeM, in steps of 0.1 clamped to 0..1: at 0.95, Up
    /// gives min(1, 1.05) = 1. Both down and up events return true without reaching base, so the
    /// default volume-key handling does not run. Every other key goes to base.
    /// </summary>
    public override bool DispatchKeyEvent(KeyEvent theEvent) {

      KeyEventActions action = theEvent.Action;
      switch (theEvent.KeyCode) {
        case Keycode.VolumeUp:
          if (action == KeyEventActions.Down) {
            volumeM = System.Math.Min(1f, volumeM + (1f / 10));
          }
          break;
        case Keycode.VolumeDown:
          if (action == KeyEventActions.Down) {
            volumeM = System.Math.Max(0f, volumeM - (1f / 10));
          }
          break;
        default:
          return base.DispatchKeyEvent(theEvent);
      }
      return true;
    }

    /// <summary>
    /// Back is resolved by priority: logon view, then web view, then duel view, then settings view,
    /// and only when none is open does the game state decide.
    /// </summary>
    public override bool OnKeyUp(Keycode keyCode, KeyEvent keyEvent) {
      bool handled = false;
      if (keyCode == Keycode.Back) {
        if (mainViewM.logonViewM != null) {
          // From the register screen Back returns to the logon setup state; from the plain logon
          // screen it closes logon and goes to startup.
          if (mainViewM.logonViewM.registerView != null) {
            wordClickM.changeToStateSetupLogon();
            handled = true;
          } else {
            wordClickM.changeToStateStartup();
            mainViewM.deleteLogonView();
            handled = true;
          }
        } else if (mainViewM.webView != null) {
          mainViewM.deleteWebView();
          handled = true;
        } else if (mainViewM.duelViewM != null) {
          wordClickM.changeToStateSetup();
          mainViewM.createSettingsView();
          handled = true;
        } else if (mainViewM.settingsViewM != null) {
          // Inside help, Back returns to the setup state; otherwise it closes settings and goes to
          // startup.
          if (mainViewM.settingsViewM.helpView != null) {
            wordClickM.changeToStateSetup();
            handled = true;
          } else {
            wordClickM.changeToStateStartup();
            mainViewM.deleteSettingsView();
            handled = true;
          }
        } else {
          // Active play states cancel the game without a message, IDLE moves to setup, and ended
          // states return to IDLE. Any other state leaves handled false.
          switch (wordClickM.state) {
            case WordClick.Model.WordClick.State.REMOTE_GAME_SETUP:
            case WordClick.Model.WordClick.State.RUNNING:
            case WordClick.Model.WordClick.State.RUNNING_LEVEL_FINISHED:
            case WordClick.Model.WordClick.State.RUNNING_PAUSED:
              wordClickM.changeToStateCanceled("", false);
              handled = true;
              break;
            case WordClick.Model.WordClick.State.IDLE:
              wordClickM.changeToStateSetup();
              handled = true;
              break;
            case WordClick.Model.WordClick.State.FINISHED:
            case WordClick.Model.WordClick.State.CANCELED:
            case WordClick.Model.WordClick.State.ERROR:
              wordClickM.changeToStateIdle();
              handled = true;
              break;
          }
        }
      }
      if (handled == false) {
        // Unhandled keys, and Back in unlisted states, fall back to the base behaviour.
        handled = base.OnKeyUp(keyCode, keyEvent);
      }
      return handled;
    }

    public override void OnConfigurationChanged(Configuration newConfig) {
      base.OnConfigurationChanged(newConfig);
    }

    /// <summary>
    /// Static so that code holding any Context can call it. Notification id 0 makes a newer invite
    /// replace the one already shown. Tapping it opens this activity with the default notification
    /// sound.
    /// </summary>
    public static void s_giveInviteNotification(Context context, string inviter) {
      NotificationManager notificationManager = (NotificationManager)context.GetSystemService("notification");
      Notification notification = new Notification(Resource.Drawable.icon, inviter + " wants to play with you");
      Uri soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
      notification.Sound = soundUri;
      PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(WcBaseActivity)), 0);
      notification.SetLatestEventInfo(context, "WordCliq Notification", inviter + " wants to play with you", pendingIntent);
      notificationManager.Notify(0, notification);
    }

    /// <summary>
    /// Starts volumeM at the current music-stream ratio, e.g. level 6 of max 15 gives 0.4. The pool
    /// plays up to 10 streams at once on the music stream.
    /// </summary>
    private void prepareAudio() {
      audioManagerM = (AudioManager)GetSystemService("audio");
      float curVol = audioManagerM.GetStreamVolume(Stream.Music);
      maxVolumeM = audioManagerM.GetStreamMaxVolume(Stream.Music);
      volumeM = curVol / maxVolumeM;

      // Subscribed before the samples load, so the handler is in place as soon as the model
      // requests sounds.
      wordClickM.playSoundsSubmitterM += playSound;

      soundPoolM = new SoundPool(10, Stream.Music, 0);
      FANFARE_ID = soundPoolM.Load(this, Resource.Drawable.fanfare, 1);
      WORD_ID = soundPoolM.Load(this, Resource.Drawable.word, 1);
      NO_WORD_ID = soundPoolM.Load(this, Resource.Drawable.no_word, 1);
      END_SOUND_ID = soundPoolM.Load(this, Resource.Drawable.game_over, 1);
    }

    /// <summary>
    /// Plays the mapped sample once (loop 0) at normal rate, with both channels at volumeM and
    /// priority 1.
    /// </summary>
    private void playSound(WordClick.Model.WordClick.SoundIds wcSoundId) {
      int id = 0;
      switch (wcSoundId) {
        case WordClick.Model.WordClick.SoundIds.WORD_ID:
          id = WORD_ID;
          break;
        case WordClick.Model.WordClick.SoundIds.NO_WORD_ID:
          id = NO_WORD_ID;
          break;
        case WordClick.Model.WordClick.SoundIds.FANFARE_ID:
          id = FANFARE_ID;
          break;
        case WordClick.Model.WordClick.SoundIds.END_SOUND_ID:
          id = END_SOUND_ID;
          break;
        default:
          break;
      }
      soundPoolM.Play(id, volumeM, volumeM, 1, 0, 1f);
    }

    /// <summary>
    /// Maps a dictionary name to its compressed asset, e.g. "English" opens
    /// "English.Dictionary.compr".
    /// </summary>
    private System.IO.Stream inStreamCreationSubscriber(string dictionary) {
      return Assets.Open(string.Format("{0}.Dictionary.compr", dictionary));
    }
    /// <summary>
    /// A missing key reads as 1, so a first run with version code 1 deletes nothing. Any other
    /// change, e.g. stored 36 vs installed 37, stores 37 and deletes the temporary dictionaries.
    /// </summary>
    private void handleVersionChange(int versionCode) {
      var v = sharedPreferences.GetInt("storedVersionCode", 1);
      if (versionCode != v) {
        ISharedPreferencesEditor editor = sharedPreferences.Edit();
        editor.PutInt("storedVersionCode", versionCode);
        editor.Commit();
        WordClick.Model.Dictionary.s_deleteTempDictionarys();
      }
    }

    /// <summary>
    /// Writes every settings field under the keys createAndReadSettings reads; Commit writes
    /// synchronously.
    /// </summary>
    private void writeSettingsToSharedPreferences(Settings settings) {

      ISharedPreferencesEditor editor = sharedPreferences.Edit();
      editor.PutString("username", settings.username);
      editor.PutString("password", settings.password);
      editor.PutString("remoteUsername", settings.opponentName);
      editor.PutInt("multiFinishScore", settings.multiFinishScore);
      editor.PutInt("highScore", settings.highScore);
      editor.PutInt("maxlevel", settings.maxLevel);
      editor.PutString("serverUri", settings.serverUri);
      editor.PutString("dictionaryName", settings.dictionaryName);
      editor.PutBoolean("soundIsOn", settings.soundIsOn);
      editor.PutInt("startLevel", (int)settings.startLevel);
      editor.PutInt("timesLeftToRate", settings.timesLeftToRate);
      editor.PutBoolean("pushDisabled", settings.pushDisabled);
      editor.Commit();
    }

    /// <summary>
    /// Missing keys fall back to defaults: empty credentials, opponent "--MYSELF--", English, sound
    /// on, start level 1, 10 rate prompts, finish score 200, push enabled. The server URI always
    /// comes from General.SERVER_URI; the stored "serverUri" is never read back.
    /// </summary>
    private void createAndReadSettings() {
      settingsM = new Settings(sharedPreferences.GetString("username", ""),
                              sharedPreferences.GetString("password", ""),
                              sharedPreferences.GetString("remoteUsername",
                                                 "--MYSELF--"),
                              sharedPreferences.GetInt("highScore", 0),
                              sharedPreferences.GetInt("maxlevel", 0),
                              General.SERVER_URI,
                              sharedPreferences.GetString("dictionaryName", "English"),
                              sharedPreferences.GetBoolean("soundIsOn", true),
                              (WordClick.Model.WordClick.StartLevel)sharedPreferences.GetInt("startLevel", 1),
                              sharedPreferences.GetInt("timesLeftToRate", 10),
                              sharedPreferences.GetInt("multiFinishScore", 200),
                              sharedPreferences.GetBoolean("pushDisabled", false)
      );
    }

    /// <summary>
    /// Samples the decoded animation at ten frames per second into bitmaps, then recolours each
    /// frame so dark pixels become transparent and mid-bright pixels become translucent white.
    /// </summary>
    public System.Drawing.Image[] generateHighScoreMovieBitmaps(byte[] data, int byteCount) {
      System.Drawing.Image[] images = new System.Drawing.Image[0];
      using (Movie movie = Movie.DecodeByteArray(data, 0, byteCount)) {
        int movieDurationMs = movie.Duration();
        // Duration in ms times 10 / 1000 frames: 2500 ms gives 25 frames. A duration under 100 ms
        // gives an empty array.
        images = new System.Drawing.Image[movieDurationMs*10/1000];
        int width = movie.Width();
        int height=movie.Height();
        // One pixel buffer is reused for all frames, since GetPixels overwrites it each time.
        int[] pixels=new int[width*height];
        for (int i = 0; i < images.Length; i++) {
          Bitmap bitmap = Bitmap.CreateBitmap(movie.Width(), movie.Height(), Bitmap.Config.Argb8888);
          images[i] = new System.Drawing.Image( bitmap);
          using (Canvas canvas = new Canvas(bitmap)) {
            // Frame i is drawn at duration * i / frameCount: with 2500 ms and 25 frames, frame 3
            // is at 300 ms.
            movie.SetTime(movieDurationMs*i/images.Length);
            movie.Draw(canvas, 0, 0);
          }
          images[i].androidBitmap.GetPixels(pixels,0,width,0,0,width,height);
          for (int j = 0; j < height*width; j++) {
            // Brightness is the R+G+B sum, in 0..765. At 48 or less the pixel becomes fully
            // transparent. From 49 to 254 it becomes white with alpha min(b*4/3, 255), e.g. 120
            // gives alpha 160. At 255 or more it is left as is.
            int brightness = Color.GetRedComponent(pixels[j]) + Color.GetGreenComponent(pixels[j]) + Color.GetBlueComponent(pixels[j]);
            if (brightness <= 48) {
              pixels[j] = 0;
            } else if (brightness < 255) {
              pixels[j] =(int)Color.Argb(System.Math.Min(brightness * 4 / 3, 255), 255, 255, 255);
            }
          }
          images[i].androidBitmap.SetPixels(pixels, 0, width, 0, 0, width, height);
        }
      }

      return images;
    }
  }
}
