using System;
using Valmebex.Utilities;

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

		//----------------------------------------------------------------
		/// <summary>The connection type in the settings (InternetSMS/Connection); GSM when none is set.</summary>
		public static ConnectionType GetCommsType()
		{
			string sType = new ConfigFile().GetString("InternetSMS", "Connection", ConnectionType.GSM.ToString());
			return string.Equals(sType, ConnectionType.Internet.ToString(), StringComparison.OrdinalIgnoreCase) ? ConnectionType.Internet : ConnectionType.GSM;
		}
	}
}
