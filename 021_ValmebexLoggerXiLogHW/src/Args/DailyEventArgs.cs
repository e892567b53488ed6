/*
 * Parses a daily trigger response. It records whether the response text contains "ETA" in any
 * letter case, which it treats as analogue, and reads the board type from the text. It then hands
 * everything after the first '=' to Triggers.Parse. Clear replaces the triggers with a new
 * instance and resets the board to Ignore.
 */
using System;
using Valmebex.Logger.Text;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.HW.Properties;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for DailyEventArgs.
	/// </summary>
	public class DailyEventArgs: TextLoggerResponseEventArgs,ILoggerResponseEventArgs
	{
		#region Member variables
		private bool m_IsAnalogue = false;
		private Triggers m_Triggers = new Triggers();
		private BoardProperties.BoardType m_Board;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public DailyEventArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public DailyEventArgs(TextLoggerResponseEventArgs obj):base(obj)
		{
		}
		#endregion

		#region Properties

		public Triggers Triggers{get{return m_Triggers;}}

		public bool IsAnalogue 
		{
			get{return m_IsAnalogue;}
			
		}

		public BoardProperties.BoardType Board
		{
			get{return m_Board;}
		}

		#endregion

		#region ILoggerResponseEventArgs Members

		public bool ParseResponse(LoggerResponseEventArgs obj, Logger objLogger)
		{
			TextLoggerResponseEventArgs txtResponse = obj as TextLoggerResponseEventArgs;

			// A response that is not text-based returns false and leaves all state unchanged.
			if (txtResponse  == null)
				return false;

			string val = "ETA";
			
			val = val.ToUpper();
			string str = txtResponse.TextResponse;

			m_IsAnalogue = false;
			// Both sides are upper-cased, so the match ignores case.
			if(str.ToUpper().IndexOf(val) != -1)
			{
				m_IsAnalogue=true;
			}

			m_Board = BoardProperties.GetBoardType(str);
			int nStart = str.IndexOf("=");
			// An '=' at position 0, or no '=' at all, makes the method return false after the
			// flags and board have already been updated.
			if(nStart > 0)
			{
				// Trim('=') removes the leading '=' that Substring keeps. It also removes any '='
				// at the end.
				this.m_Triggers.Parse(str.Substring(nStart).Trim(new char[]{'='}));
				return true;
			}

			return false;
		}


		public void Clear()
		{
			m_Triggers = new Triggers();
			m_IsAnalogue = false;
			m_Board = BoardProperties.BoardType.Ignore;	
		}

		#endregion
	}
}
