/*
 * Reads the main battery fail voltage and, when present, the auxiliary one from a logger response.
 * NaN marks a voltage that has not been read.
 */
using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for BatteryFailVoltsResponseEventArgs.
	/// </summary>
	public class BatteryFailVoltsResponseEventArgs: TextLoggerResponseEventArgs,ILoggerResponseEventArgs 
	{
		#region Member variables
		/// <summary>
		/// These start as NaN, and Clear sets them back to NaN, so callers can test double.IsNaN to
		/// see whether each voltage was reported.
		/// </summary>
		public double MainBatteryFailVoltage = double.NaN;
		public double AuxBatteryFailVoltage = double.NaN;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public BatteryFailVoltsResponseEventArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public BatteryFailVoltsResponseEventArgs(TextLoggerResponseEventArgs obj):base(obj)
		{
		}
		#endregion

		#region ILoggerResponseEventArgs Members

		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			bool rValue = true;
			TextLoggerResponseEventArgs eArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			if (eArgs.Parameters.Length > 0)
			{
			MainBatteryFailVoltage=TextLogger.EnglishDoubleParse(eArgs.Parameters[0],false);
				// When only one parameter is given, the auxiliary voltage is left as it was, which
				// is NaN after Clear.
				if (eArgs.Parameters.Length > 1)
				{
				AuxBatteryFailVoltage=TextLogger.EnglishDoubleParse(eArgs.Parameters[1],false);
				}
			}
			else
			{
				// With no parameters the exception carries the text response.
				// AnalogueCountsResponseEventArgs instead passes Response to a LoggerException.
				throw new TextLoggerException(eArgs.SiteDesc,XiLogRes.GetResourceString("srIncorrectCommandFormat"),eArgs.TextResponse);
			}
			return rValue;
		}

		void ILoggerResponseEventArgs.Clear()
		{
			MainBatteryFailVoltage=double.NaN;
			AuxBatteryFailVoltage=double.NaN;
		}

		#endregion
	}
}
