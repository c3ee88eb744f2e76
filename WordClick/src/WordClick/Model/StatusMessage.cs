/*
 * Builds the one-line status text for the game screen from a small state machine: START and SETUP
 * give fixed prompts, SCORE shows the cached score line, and WORD shows the last taken word for
 * about two seconds before onTimer drops back to SCORE. updateScore and updateWordTaken feed the
 * text; getStatusMessage only reads it.
 */
using System;

namespace WordClick.Model
{
	public class StatusMessage
	{
		public enum MessageState{START, SCORE, WORD, SETUP}
		
		/// <summary>
		/// Starts as START, the enum's first value.
		/// </summary>
		MessageState messageStateM;

		const string START_MESSAGE = "Press \"Play offline\" / \"Play online\" to start the game";
		
		const int WORD_SHOW_DURATION = 2;

		DateTime WordShow = new DateTime(0);
		DateTime wordShowEndTimeM = new DateTime(0);
		int timeRemainingM = 0;
		int scoreM = 0;
		int levelScoreM = 0;
		int levelM = 0;
		string opponentM = ""; 
	
		string scoreStrM = "";
		string wordTakenStrM = "";

	
	
		// properties
		public MessageState messageState
		{
			set{messageStateM = value;}
		}
	
		internal void updateScore(int timeRemaining, int score, int levelScore, int level, string opponent)
		{
			// A word message in progress is not cut short by score updates; the new score text is
			// still cached and appears once WORD ends.
			if(messageStateM != MessageState.WORD)
			{
				messageStateM = MessageState.SCORE;
			}

			if(	timeRemainingM != timeRemaining 
			|| 	scoreM != score 
			|| 	levelScoreM != levelScore
			|| 	levelM != level
			||	opponentM != opponent)
			{
				timeRemainingM = timeRemaining;
				scoreM = score;
				levelScoreM = levelScore;
				levelM = level;
				opponentM = opponent;
				string opponentStatus = "";
				if(opponent.Length != 0)
				{
					opponentStatus = string.Format("\r\nPlaying against {0}", opponent);
				}
				// With 30, 120, 40, 2 and an empty opponent this gives "Time left: 30, Score: 120
				// (40), Level: 2".
				scoreStrM = string.Format("Time left: {0}, Score: {1} ({2}), Level: {3}{4}", timeRemaining, score, levelScore, level, opponentStatus);
			}
		}
	
		public void updateWordTaken(string word, int wordScore, bool alreadyUsed)
		{
			wordShowEndTimeM = DateTime.Now.AddSeconds(WORD_SHOW_DURATION);

			messageStateM = MessageState.WORD;
			if(alreadyUsed)
			{
				wordTakenStrM = string.Format("Word:\"{0}\" is already used!", word);
			}
			else
			{
				wordTakenStrM = string.Format("Word:\"{0}\"  Score:{1}", word, wordScore);
			}
		}

		internal void onTimer(DateTime time)
		{
			if(messageStateM == MessageState.WORD)
			{
				// Strictly after the end time, so the word stays up for at least
				// WORD_SHOW_DURATION seconds of local clock time.
				if(time > wordShowEndTimeM)
				{
					messageStateM = StatusMessage.MessageState.SCORE;
				}
			}
		}

		public string getStatusMessage()
		{
			string statusMessage = "";

			switch(messageStateM)
			{
				case MessageState.SETUP:
					statusMessage = "Press play to start game.";
					break;
				case MessageState.START:
					statusMessage = START_MESSAGE;
					break; 
				case MessageState.SCORE:
					statusMessage = scoreStrM;  
					break; 
				case MessageState.WORD:
					statusMessage = wordTakenStrM;  
					break;
			}
			return statusMessage;
		}
	}
}
