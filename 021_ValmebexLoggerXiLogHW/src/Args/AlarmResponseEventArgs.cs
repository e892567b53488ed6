/*
 * Holds the free-text message of an alarm response from the logger. ParseResponse takes the text
 * after the logger's response prefix and the word ALARM, drops one leading colon, and trims
 * whitespace. For example, a response of the prefix followed by "ALARM: Low" gives the message
 * "Low".
 */
using System;
using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for AlarmResponseEventArgs.
	/// </summary>
	public class AlarmResponseEventArgs: TextLoggerResponseEventArgs,ILoggerResponseEventArgs 
	{
		#region Members

		/// <summary>
		/// Stays empty until ParseResponse runs, and Clear puts it back to empty.
		/// </summary>
		private string m_strMessage = "";

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public AlarmResponseEventArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public AlarmResponseEventArgs(TextLoggerResponseEventArgs obj):base(obj)
		{
		}
		#endregion

		#region Properties

		public string Message
		{
			get{return m_strMessage;}
		}
		#endregion

		#region ILoggerResponseEventArgs Members

		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			bool rValue = true;
			TextLoggerResponseEventArgs eArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			// The prefix comes from the logger, so the number of characters skipped depends on
			// which logger made the response.
			string response = ((objLogger as ITextLogger).LoggerResponsePrefix+"ALARM");
			this.m_strMessage = eArgs.TextResponse.Substring(response.Length);
			// Only one leading colon is removed; the Trim afterwards removes the spaces on both
			// sides.
			if(this.m_strMessage[0] == ':') 
			{
				this.m_strMessage = this.Message.Substring(1);
			}
			this.m_strMessage = this.Message.Trim();
			return rValue;
		}

		void ILoggerResponseEventArgs.Clear()
		{
			m_strMessage = "";
		}

		#endregion
	}
}
