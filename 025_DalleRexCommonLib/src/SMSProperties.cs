using System;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// The SMS settings of the program (settings file section InternetSMS).
	/// </summary>
	public class SMSProperties
	{
		//----------------------------------------------------------------
		/// <summary>How SMS reach the loggers: a GSM modem of the SMS service, or the Internet.</summary>
		public enum ConnectionType
		{
			GSM,
			Internet
		}
	}
}
