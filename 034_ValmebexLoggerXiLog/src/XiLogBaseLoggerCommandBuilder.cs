using System;
using System.Globalization;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog
{
	/// <summary>
	/// The commands all XiLog loggers share beyond the text logger's: the site name, the notes, the daily
	/// message transmit (MTT) and receive (MRT) times, and EE memory access by the family's own locations.
	/// </summary>
	public class XiLogBaseLoggerCommandBuilder : TextLoggerCommandBuilder
	{
		//----------------------------------------------------------------
		public const string XC_SITE_NAME = "NAME";
		public const string XC_NOTES = "NOTES";
		public const string XC_MESSAGE_TRANSMIT_TIME = "MTT";
		public const string XC_MESSAGE_RECEIVE_TIME = "MRT";

		//----------------------------------------------------------------
		public XiLogBaseLoggerCommandBuilder(Logger objLogger) : base(objLogger) { }

		//----------------------------------------------------------------
		/// <summary>
		/// EE read of a family location (XiLogEEMemoryLocations), through the virtual LoggerEEMemoryLocations
		/// form (called through the base type, which a plain call here would not reach) so the family can add
		/// its board number. A LoggerEEMemoryLocations passed here (a family override
		/// calling its base) gets the text logger's command.
		/// </summary>
		public string QueryEEMemoryCommand(Enum eAddress, int iDataLength)
		{
			if (eAddress is LoggerEEMemoryLocations)
			{
				return base.QueryEEMemoryCommand((LoggerEEMemoryLocations)eAddress, iDataLength);
			}
			return ((TextLoggerCommandBuilder)this).QueryEEMemoryCommand((LoggerEEMemoryLocations)Convert.ToUInt32(eAddress), iDataLength);
		}

		//----------------------------------------------------------------
		/// <summary>EE write of a family location; as QueryEEMemoryCommand(Enum, int).</summary>
		public string SetEEMemoryCommand(Enum eAddress, int iDataLength, byte[] arData)
		{
			if (eAddress is LoggerEEMemoryLocations)
			{
				return base.SetEEMemoryCommand((LoggerEEMemoryLocations)eAddress, iDataLength, arData);
			}
			return ((TextLoggerCommandBuilder)this).SetEEMemoryCommand((LoggerEEMemoryLocations)Convert.ToUInt32(eAddress), iDataLength, arData);
		}

		//----------------------------------------------------------------
		public string QueryLoggerNameCommand()
		{
			return XC_SITE_NAME;
		}

		//----------------------------------------------------------------
		/// <summary>NAME="Reservoir 3".</summary>
		public string SetLoggerNameCommand(string strName)
		{
			return string.Format("{0}=\"{1}\"", XC_SITE_NAME, strName);
		}

		//----------------------------------------------------------------
		public string QueryLoggerNotesCommand()
		{
			return XC_NOTES;
		}

		//----------------------------------------------------------------
		/// <summary>NOTES="Valve chamber, north side".</summary>
		public string SetLoggerNotesCommand(string strNotes)
		{
			return string.Format("{0}=\"{1}\"", XC_NOTES, strNotes.Replace("\"", "'"));
		}

		//----------------------------------------------------------------
		public string QueryMessageTransmitTimeCommand()
		{
			return XC_MESSAGE_TRANSMIT_TIME;
		}

		//----------------------------------------------------------------
		/// <summary>MTT=08:30,1: send the daily messages at 08:30 (1 enabled, 0 disabled).</summary>
		public string SetMessageTransmitTimeCommand(TimeSpan tsTime, bool bEnabled)
		{
			return string.Format("{0}={1}", XC_MESSAGE_TRANSMIT_TIME, TimeParameter(tsTime, bEnabled));
		}

		//----------------------------------------------------------------
		public string QueryMessageReceiveTimeCommand()
		{
			return XC_MESSAGE_RECEIVE_TIME;
		}

		//----------------------------------------------------------------
		/// <summary>MRT=20:00,1: look for incoming messages daily at 20:00 (1 enabled, 0 disabled).</summary>
		public string SetMessageReceiveTimeCommand(TimeSpan tsTime, bool bEnabled)
		{
			return string.Format("{0}={1}", XC_MESSAGE_RECEIVE_TIME, TimeParameter(tsTime, bEnabled));
		}

		//----------------------------------------------------------------
		private static string TimeParameter(TimeSpan tsTime, bool bEnabled)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00},{2}", tsTime.Hours, tsTime.Minutes, bEnabled ? 1 : 0);
		}
	}
}
