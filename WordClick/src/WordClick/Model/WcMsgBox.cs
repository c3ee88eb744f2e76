/*
 * Describes one message box: its text, two button labels, a unique id and the click callback, with
 * a static helper that word-wraps text into short rows. When a button is pressed, callClickHandler
 * stores which one before invoking the callback, so the handler can read result.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace WordClick.Model
{
    public class WcMsgBox
    {
		public enum Result {None, Btn0, Btn1}
		public delegate void ClickHandler(WcMsgBoxMgr wcMsgBoxMgr);
		public int id {get; private set;}
		public DateTime showMsgTime {get; set;}
		public string message {get; private set;}

		public event ClickHandler clickHandlerM;
		public Result result {get; private set; }

		private const int MAX_CHARS = 20;
		/// <summary>
		/// Shared by all boxes; each construction takes the next value.
		/// </summary>
		private static int s_nextIdM = 1; // 0 is reserved for non existing

		public string btn0;
		public string btn1;

		public void setMsg(string msg)
		{
			lock(WcMsgBoxMgr.s_lock)
			{
				message = msg;
			}
		}

		public WcMsgBox(string message, string btn0, string btn1, ClickHandler OnClick)
		{
			// Stays Btn0 until callClickHandler records the pressed button.
			this.result = Result.Btn0;

            this.message = message;
			this.btn0 = btn0;
			this.btn1 = btn1;
			id = s_nextIdM++;

			showMsgTime = new DateTime(0);

			if(OnClick != null){clickHandlerM = OnClick;}
		}

		/// <summary>
		/// Wraps rows longer than MAX_CHARS at their last space or tab, replacing it with "\r\n",
		/// or breaks hard if the row has none; for ten a's, a space and twelve b's, the space
		/// becomes the break. Once maxRows rows are counted the rest is dropped, and the result
		/// always ends with a line break.
		/// </summary>
		public static string s_splitStrToFit(string str, int maxRows = int.MaxValue)
		{
			int rowStart = 0;
			int lastFitBreakPoint = 0;
			StringBuilder result = new StringBuilder();
			int currRow = 0;

			for(int charCounter = 0, rowCounter = 0;charCounter < str.Length && rowCounter<maxRows;charCounter++)
			{
				result.Append(str[charCounter]);

				switch(str[charCounter])
				{
					case '\n': // control
						rowCounter++;
						rowStart = result.Length - 1;
						lastFitBreakPoint = 0;
						break;	
					case '\t':
					case ' ':
						lastFitBreakPoint = result.Length - 1;
						break;
	
				}

				if(result.Length-1 - rowStart > MAX_CHARS)
				{
					if(lastFitBreakPoint != 0)
					{
						result.Insert(lastFitBreakPoint, "\r\n");
						result.Remove(lastFitBreakPoint + 2, 1);
						rowStart = lastFitBreakPoint + 1;
					}
					else
					{
						result.Append("\r\n");
						rowStart = result.Length - 1;
					}
					lastFitBreakPoint = 0;

					rowCounter++;

				}
				currRow++;
			}
			if(result.Length==0 || result[result.Length-1] != '\n')
			{
				result.Append("\r\n");
			}

			return result.ToString();
		}

		public void callClickHandler(WcMsgBoxMgr wcMsgBoxMgr, Result result)
		{
			this.result = result;

			//the box can delete itself during click handler
			// call the clickHandler even if msgBox is closed
			if(clickHandlerM != null){clickHandlerM(wcMsgBoxMgr);}
		}
    }
}
