/*
 * Reads a single on/off blank state from the first response parameter, converting it through an
 * integer to a boolean.
 */
using System;
using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for BlankEventArgs.
	/// </summary>
	public class BlankEventArgs:TextLoggerResponseEventArgs,ILoggerResponseEventArgs 
	{
		#region Member Variables
		private bool m_blnBlanked;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public BlankEventArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public BlankEventArgs(TextLoggerResponseEventArgs obj):base(obj)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Clear leaves this unchanged, so it keeps the last parsed state.
		/// </summary>
		public bool Blanked{get{return m_blnBlanked;}}

		#endregion

		#region ILoggerResponseEventArgs Members

		void ILoggerResponseEventArgs.Clear()
		{
		}

		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			TextLoggerResponseEventArgs eArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			try
			{
				// Any non-zero integer counts as blanked. For example, "0" gives false and "2"
				// gives true. Text that is not numeric, or a missing parameter, throws.
				m_blnBlanked = Convert.ToBoolean(Convert.ToInt32(eArgs.Parameters[0]));
			}
			catch(Exception e)
			{
				throw new Exception(e.Message+"\r\n"+eArgs.TextResponse);
			}
			// The return value is the blank state itself, not a parse-success flag, so a response
			// of "0" also returns false.
			return m_blnBlanked;
		}

		#endregion
	}
}
