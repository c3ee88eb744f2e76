using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using System.Threading;
using WordClick.Shared;

namespace WordClick.Model
{
	public class Push
	{
		public void sendInviteFinishedAsync(int gameId)
		{
			// The request and any failure box run on a pool thread, so the caller returns at once.
			System.Threading.ThreadPool.QueueUserWorkItem(o =>
			{
			using (WcWebClient wc = new WcWebClient())
			{
				string url = string.Format("{0}Push/InviteFinished?gameId={1}", serverUriM, gameId);
				try
				{
				wc.DownloadString(new Uri(url));
				}
				catch
				{
					// The close handler always closes the first box in the manager, not
					// necessarily this one.
					msgBoxMgrM.showMsgBox("Push: InviteFinished\r\nhandshake failed.\r\n", "Close"
					, "", delegate(WcMsgBoxMgr wcMsgBoxMgr){wcMsgBoxMgr.closeMsgBox(wcMsgBoxMgr.wcMsgBoxes.First());});
				}
			}
			});

		}

		public void sendInviteCanceledAsync(int gameId)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(o =>
			{
			using (WcWebClient wc = new WcWebClient())
			{
				try
				{
					Uri url = new Uri(string.Format("{0}Push/InviteCanceled?gameId={1}", serverUriM, gameId));
					wc.DownloadString(url);
				}
				catch
				{
					msgBoxMgrM.showMsgBox("Failed to cancel invite.", "Close", "", delegate(WcMsgBoxMgr wcMsgBoxMgr){wcMsgBoxMgr.closeMsgBox(wcMsgBoxMgr.wcMsgBoxes.First());});
				}
			}
			});

		}

		/// <summary>
		/// The web client is created on the calling thread, and used and disposed on the pool
		/// thread.
		/// </summary>
		public void sendPushInviteAsync(string opponent, string serverUri, string dictionaryName, WordClick wc)
		{
			WcWebClient webClient = new WcWebClient();

			System.Threading.ThreadPool.QueueUserWorkItem(o =>
			{
			// Opponent and dictionary names are escaped into the query string.
			Uri url = new Uri(serverUri + "Push/SendPushInvite?opponentName=" + Uri.EscapeDataString(opponent) + "&dictionaryName=" + Uri.EscapeDataString(dictionaryName));

			string response = "";
			try
			{
				// The server's msg text is shown as-is; a failed call or unreadable reply shows a
				// fixed failure text instead.
				response = JsonHelper.JsonDeserialize<SendPushInviteResult>(webClient.DownloadString(url)).msg;
			}
			catch
			{
				response = "Failed to send invite.";
			}
			webClient.Dispose();

			msgBoxMgrM.showMsgBox(response, "Tap here to continue.", "", delegate(WcMsgBoxMgr wcMsgBoxMgr){wcMsgBoxMgr.closeMsgBox(wcMsgBoxMgr.wcMsgBoxes.First());});

			});
		}

		public void getPendingInvitesAsync()
		{
			// Nothing is fetched while push is disabled or before a username is set.
			if(!pushDisabledM && settingsM.username.Length > 0)
			{
			System.Threading.ThreadPool.QueueUserWorkItem(o =>
			{
			try
			{
				using WcWebClient webClient = new WcWebClient();
				string url = string.Format("{0}Push/GetPendingInvites?userName={1}", serverUriM, Uri.EscapeDataString(settingsM.username));
				// Any network or JSON error is swallowed by the empty catch, so a failed poll
				// leaves the pending list unchanged.
				List<PushInviteData> invites = JsonHelper.JsonDeserialize<List<PushInviteData>>(webClient.DownloadString(new Uri(url)));
				if(invites != null)
				{
					// showPushInviteMsgBox takes the same lock to pop an invite.
					lock(pendingInvitesLockM)
					{
						// An invite is skipped if it was already shown (in handledInvites) or is
						// still queued, so repeated polls add each game id once.
						foreach(PushInviteData invite in invites)
						{
							//if not already handled and doesn't already exist in pendingInvites
							if(handledInvites.ContainsKey(invite.gameId) == false
							&& pendingInvites.Where(y => y.gameId == invite.gameId).Count() == 0)
							{
								pendingInvites.Add(invite);
							}
						}
					}
				}
			}
			catch { }
			});
			}
		}


		public bool pushDisabledM{get; private set;}
		public List<PushInviteData> pendingInvites{get; private set;}

		private string serverUriM;
		private WebTalker webTalkerM;
		private WcMsgBoxMgr msgBoxMgrM;
		private string currDictionaryM; // dictionary of the accepted push game
		public string currDictionary
		{
			get{return currDictionaryM;}
		}

		/// <summary>
		/// While this is set, showPushInviteMsgBox shows no further invites until resetCurrOpponent
		/// clears it.
		/// </summary>
		private string currOpponentM;	//opponent of the accepted push game - also indicator for we could be in a push game
		public string currOpponent { get { return currOpponentM; } }
		public void resetCurrOpponent() { currOpponentM = null; }

		private PushInviteData currInviteM; //when invite message box is up, this is the inviteData 
		public PushInviteData currInvite { get { return currInviteM; } }
		
		object pendingInvitesLockM = new object();
		/// <summary>
		/// Keyed by game id; an invite enters here as it is shown and is never removed, so a game
		/// id is shown at most once per Push instance.
		/// </summary>
		Dictionary<int, PushInviteData> handledInvites = new Dictionary<int, PushInviteData>();

		AutoResetEvent eventDownloadString = new AutoResetEvent(false);
		private Settings settingsM;
		public Push(string serverUri, WebTalker webTalker, bool pushDisabled, WcMsgBoxMgr msgBoxMgr, Settings settings)
		{
			this.serverUriM = serverUri;
			this.webTalkerM = webTalker;
			this.pendingInvites = new List<PushInviteData>();
			this.pushDisabledM = pushDisabled;
			this.msgBoxMgrM = msgBoxMgr;
			this.settingsM = settings;
		}

		/// <summary>
		/// Returns true when the value is unchanged or the server call succeeded; on failure the
		/// local state and settings stay as they were.
		/// </summary>
		public bool setPushDisabled(bool pushDisabled, Settings settings)
		{
			bool ret = true;
			if(pushDisabled != this.pushDisabledM)
			{
				ret = false;
				using WcWebClient wc = new WcWebClient();
				// The query sends the requested value; the field is only updated after the call
				// succeeds.
				string strUri = string.Format("{0}Push/DisableEnable?disable={1}", serverUriM, pushDisabled.ToString().ToLower());
				Uri uri = new Uri(strUri);
				try
				{
					wc.DownloadString(uri);
					// Writing settings.pushDisabled raises the settings-changed event when the
					// value differs.
					settings.pushDisabled = pushDisabledM = pushDisabled;
					pushDisabledM = pushDisabled;
					ret = true;
				}
				catch
				{
					msgBoxMgrM.showMsgBox("Failed to enable/disable\r\nPlease try later\r\n", "Tap here to continue!", "", delegate(WcMsgBoxMgr wcMsgBoxMgr){wcMsgBoxMgr.closeMsgBox(wcMsgBoxMgr.wcMsgBoxes.First());});
				}
			}

			return ret;
		}

		public class SendPushInviteResult
		{
			public bool ok {get;set;}
			public string msg {get; set;}

			public SendPushInviteResult(){}
		}
		//types used for invite messages
		public enum InviteDataType{INVITE, RESPONSE_ACCEPTED, RESPONSE_DECLINED}

		public class PushInviteData
		{
			public string opponent{get;set;}
			public bool opponentIsOnline{get;set;}
			public InviteDataType inviteDataType{get;set;}
			public string dictionaryName {get;set;}
			public int gameId {get;set;}
			/// <summary>
			/// Invites arrive as a JSON list, so each item is built through this parameterless
			/// constructor.
			/// </summary>
			public PushInviteData(){} // to satisfy json de-serialize, that needs a standard constructor
			public PushInviteData(string opponent, bool opponentIsOnline, InviteDataType inviteDataType, string dictionaryName, int gameId)
			{
				this.gameId = gameId;
				this.opponent = opponent;
				this.opponentIsOnline = opponentIsOnline;
				this.inviteDataType = inviteDataType;
				this.dictionaryName = dictionaryName;
			}
		}

		public void sendAcceptDeclineAsync(bool accepted, int gameId)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(o =>
			{
			using (WcWebClient wc = new WcWebClient())
			{
				string url = string.Format("{0}Push/InviteAcceptDecline?gameId={1}&accepted={2}", serverUriM, gameId, accepted.ToString().ToLower());

				try
				{
					wc.DownloadString(new Uri(url));
				}
				catch
				{
					msgBoxMgrM.showMsgBox("Your accept could\r\nnot be delivered.", "Close"
					, "", delegate(WcMsgBoxMgr wcMsgBoxMgr){wcMsgBoxMgr.closeMsgBox(wcMsgBoxMgr.wcMsgBoxes.First());});
				}
			}
			});

		}

		public enum ToastEventType{
			INVITE 			= 0,
			INVITE_ACCEPTED = 1,
			INVITE_DECLINED = 2
			}


        public const string
			INVITE = "invite",
			STR_DECLINED="declined",
			STR_ACCEPTED="accepted",
			INVITE_MSG_STR = "is challenging you,\r\nin a Wordcliq duel.\r\nAccept?\r\n",
			INVITE_NO_LOGGED_ON_MSG_STR = "invited you to a duel,\r\nbut has now left\r\nWordCliq\r\n",
			INVITE_RESPONSE_ACCEPTED = "accepted your invite\r\nand awaits you.\r\nStart game?",
			INVITE_RESPONSE_DECLINED = "declined your invite\r\n",
			SHARE_WC_URL = "Player: {0} wants you\r\nto try the word game WordCliq.\r\nFind installation links at:\r\nhttp://www.wordgame.example\r\n";

		
		public void onNotificationReceived()
		{
			//a notification tells if there are push-invites waiting
			//the pendingInvites list will be filled by getPendingInvitesAsync
			getPendingInvitesAsync();
		}

		/// <summary>
		/// Runs on either button; msgBox.result tells which one, Btn0 meaning accept for an INVITE.
		/// </summary>
		public void onInviteMsgBoxClicked()
		{
			//only called via the click handler set in showPushInviteMsgBox

			WcMsgBox msgBox = msgBoxMgrM.wcMsgBoxes.First(); // there will only be one message box

			//check to see which one of the two btns was pressed
			if(currInviteM != null)
			{

				WcMsgBox.Result btnResult = msgBox.result;

				//btnResult holds which button was clicked

				if(currInviteM.inviteDataType == InviteDataType.INVITE)
				{
					// An invite from a player who has gone offline is cancelled on the server
					// whichever button was pressed.
					if(currInviteM.opponentIsOnline)
					{
						msgBox.setMsg("Sending response\r\nPlease wait\r\n");
						// Any result other than Btn0 counts as a decline.
						bool acceptGame = (btnResult == WcMsgBox.Result.Btn0);
						sendAcceptDeclineAsync(acceptGame, currInviteM.gameId);

						if(acceptGame)
						{
							// Setting the opponent here blocks further invite boxes until the
							// accepted game is over.
							currOpponentM = currInviteM.opponent;
							currDictionaryM = currInviteM.dictionaryName;
						}

						currInviteM = null;
					}
					else
					{
						//opponent is not logged on
						sendInviteCanceledAsync(currInviteM.gameId);
						currInviteM = null;
					}
				}
				else
				{
					if(currInviteM.inviteDataType == InviteDataType.RESPONSE_ACCEPTED)
					{
						// Our invite was accepted; the game starts only if the opponent is still
						// online, otherwise it is cancelled.
						if(currInviteM.opponentIsOnline)
						{
							//we could be waiting for a response
							currOpponentM = currInviteM.opponent;
							currDictionaryM = currInviteM.dictionaryName;

							//tell opponent we got his invite and battle is on!
							sendInviteFinishedAsync(currInviteM.gameId);
						}
						else
						{
							sendInviteCanceledAsync(currInviteM.gameId);
						}
						currInviteM = null;
					}
					else
					{
						// A declined response ends the exchange, so the server is told the game is
						// cancelled.
						sendInviteCanceledAsync(currInviteM.gameId);
						//game is off, nothing more to do here
						currInviteM = null;
					}
				}

			}

			//check if the InviteResponse above caused us not to close
			if(currInviteM == null)
			{
				msgBoxMgrM.closeMsgBox(msgBox);
			}
		}

		public void showPushInviteMsgBox(WcMsgBoxMgr msgBoxMgr)
		{
			// Only one invite box at a time, and none while a duel opponent is set.
			if(pendingInvites.Count > 0 && currInviteM == null && currOpponentM == null) //if an opponent is already assigned, don't start a new invite battle
			{
				string initialMsg = "";

				string extraMsg = "";

				string msg = "";

				string[] btns = {"Tap here to continue.", ""};

				//pop off first pending invite and move it to handledInvites
				lock(pendingInvitesLockM)
				{
					currInviteM = pendingInvites.First();
					pendingInvites.RemoveAt(0);
					// Dictionary.Add throws if the game id is already present; the merge in
					// getPendingInvitesAsync keeps handled ids out of the pending list.
					handledInvites.Add(currInviteM.gameId, currInviteM);
				}

				if(currInviteM.inviteDataType == InviteDataType.INVITE)
				{
					// Only an invite from an online player gets Yes/No; otherwise a single
					// continue button is shown.
					initialMsg = (currInviteM.opponentIsOnline ? INVITE_MSG_STR : INVITE_NO_LOGGED_ON_MSG_STR);

					extraMsg = string.Format("with Dictionary: {0}\r\n", currInviteM.dictionaryName);
					if(currInviteM.opponentIsOnline)
					{
						btns[0] = "Yes";
						btns[1] = "No";
					}
				}

				if(currInviteM.inviteDataType == InviteDataType.RESPONSE_ACCEPTED)
				{
					initialMsg = (currInviteM.opponentIsOnline ? INVITE_RESPONSE_ACCEPTED : INVITE_NO_LOGGED_ON_MSG_STR);
				}
				
				if(currInviteM.inviteDataType == InviteDataType.RESPONSE_DECLINED)
				{
					initialMsg = (currInviteM.opponentIsOnline ? INVITE_RESPONSE_DECLINED : INVITE_NO_LOGGED_ON_MSG_STR);
				}

				// extraMsg and initialMsg are appended after formatting, so braces in a dictionary
				// name are shown as they are.
				msg = string.Format(
					"Player: {0}\r\n"
				, currInviteM.opponent) + extraMsg + initialMsg;

				msgBoxMgr.showMsgBox(msg, btns[0], btns[1], delegate(WcMsgBoxMgr wcMsgBoxMgr){onInviteMsgBoxClicked();});

			}

		}

	}
}
