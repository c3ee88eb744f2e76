/*
 * Holds the player's saved preferences and records, exposing them mostly read-only and changing
 * them only through setters and set methods that compare against the current value first. Each
 * call that actually alters a value raises settingsChangedSubmitterM once, passing the whole
 * object, so a subscriber can persist it; the serverUri setter is the exception and changes
 * silently. The constructor subscribes an empty handler, so raising the event never finds it null.
 */
using System;
using System.Xml.Serialization;

namespace WordClick.Model
{
	public delegate void SettingsChangedSubmitter(Settings settings);

    public class Settings
    {
		private int highScoreM;
		private int maxLevelM;
		public const int c_initialTimesLeftToRateM = 10;
		public const int c_multiFinishScoreDefaultM = 200;

		private string serverUriM;
		private bool pushDisabledM;

		public event SettingsChangedSubmitter settingsChangedSubmitterM;

        public string username
		{
			get{return usernameM;}
		}

		public string password
		{
			get{return passwordM;}
		}

		public int multiFinishScore
		{
			get{return multiFinishScoreM;}
		}

		public string opponentName
		{
			get{return opponentNameM;}
		}

		public int highScore
		{
			get{return highScoreM;}
		}

		public int maxLevel
		{
			get{return maxLevelM;}
		}

		public int timesLeftToRate
		{
			get{return timesLeftToRateM;}
		}

		public WordClick.StartLevel startLevel
		{
			get{return startLevelM;}
		}

		public string dictionaryName
		{
			get{return dictionaryNameM;}		
		}
        public string serverUri
        {
            get { return serverUriM; }
			set { serverUriM = value;}
        }

		public bool soundIsOn
		{
			get{return soundIsOnM;}
			set{
				if(soundIsOnM != value)
				{
					soundIsOnM = value;
					settingsChangedSubmitterM(this);
				}
			}
		}

		public bool pushDisabled
		{
			get{return pushDisabledM;}
			set{
				if(pushDisabledM != value)
				{
					pushDisabledM = value;
					settingsChangedSubmitterM(this);
				}
			}
		}
		/// <summary>
		/// Field initializers give defaults, but the only constructor overwrites every one of these
		/// fields.
		/// </summary>
		private string usernameM="";
		private string passwordM="";
		private int multiFinishScoreM = c_multiFinishScoreDefaultM;

		private string opponentNameM="--MYSELF--";

		private int timesLeftToRateM = c_initialTimesLeftToRateM;
		private WordClick.StartLevel startLevelM = WordClick.StartLevel.Medium;
		private string dictionaryNameM = "";
		private bool soundIsOnM = true;

		public Settings(string username, string password, string opponentName, int highScore, int maxlevel, string serverUri, string dictionaryName, bool soundIsOn, WordClick.StartLevel startLevel, int timesLeftToRate, int multiFinishScore, bool pushDisabled ) // fills object last time saved
		{
			usernameM = username;
			passwordM = password;

			opponentNameM = opponentName;

			highScoreM = highScore;
			maxLevelM = maxlevel;

			serverUriM = serverUri;

			dictionaryNameM = dictionaryName;
			soundIsOnM = soundIsOn;
			
			//add default empty event handler, so the event always has a subscriber

			settingsChangedSubmitterM += defaultSettingsChangedSubscriber;

			this.startLevelM = startLevel;
	
			this.timesLeftToRateM = timesLeftToRate;

			this.multiFinishScoreM = multiFinishScore;

			this.pushDisabledM = pushDisabled;
				
		}

		/// <summary>
		/// Raises the event at most once even when both the score and the level rise; for example
		/// with highScore 150 and maxLevel 3, a call with 120 and 4 updates only the level and
		/// fires one event.
		/// </summary>
		internal void updateGameMaxValuesIfNeeded(int score, int level)
		{
			bool updated = false;

			if(score > highScoreM)
			{
				highScoreM = score;
				updated = true;
			}

			if(level > maxLevelM)
			{
				maxLevelM = level;
				updated = true;
			}

			if(updated == true)
			{
				settingsChangedSubmitterM(this);
				
			}
		}

		
		private void defaultSettingsChangedSubscriber(Settings settings)
		{
			//just ignore this
		}

		public void setCredentials(string username, string password)
		{
			bool settingsChanged = false;
			
			// Values are stored trimmed and compared trimmed, so entering " abc " over a stored
			// "abc" is not a change and raises nothing.
			if(usernameM != username.Trim()) {usernameM = username.Trim(); settingsChanged=true;}
			if(passwordM != password.Trim()){passwordM = password.Trim(); settingsChanged=true;}

			if(settingsChanged == true)
			{
				settingsChangedSubmitterM(this);
			}

		}
		
		/// <summary>
		/// Unlike the pushDisabled property, this writes pushDisabledM directly; however many
		/// fields differ, the event is raised only once at the end.
		/// </summary>
		public void setValues(string opponentName, string dictionaryName, WordClick.StartLevel startLevel, int multiFinishScore, bool pushDisabled)
		{
			bool settingsChanged = false;

			if(dictionaryNameM != dictionaryName) {dictionaryNameM = dictionaryName; settingsChanged=true;}

			if(multiFinishScoreM != multiFinishScore) {multiFinishScoreM = multiFinishScore; settingsChanged=true;}

			// The opponent name is trimmed like the credentials, while the dictionary name is
			// stored exactly as given.
			if(opponentNameM != opponentName.Trim()) {opponentNameM = opponentName.Trim(); settingsChanged=true;}

			if(startLevelM != startLevel){startLevelM = startLevel; settingsChanged=true;}

			if(pushDisabledM != pushDisabled){pushDisabledM = pushDisabled; settingsChanged=true;}

			if(settingsChanged == true)
			{
		 		settingsChangedSubmitterM(this);
			}
		}

		public void decrementAndStoreTimesLeftToRate(bool isRating)
		{
			// Counts down from 10 with false calls, firing the event each step until 0; from then
			// on false calls do nothing. A true call sets -1 and always fires, and since -1 is not
			// above 0 the countdown stays finished.
			if(timesLeftToRateM > 0 | isRating) //if isRating it's final
			{	
				timesLeftToRateM = (isRating) ? -1 : timesLeftToRateM-1; 
				settingsChangedSubmitterM(this); 
			}
		}

		/// <summary>
		/// Returns a new array on each call, the default 200 first, then 500 and 1000.
		/// </summary>
		public int[] getMultiFinishScoreChoices()
		{
			return new int[]{c_multiFinishScoreDefaultM, 500, 1000};
		}

    }
}
