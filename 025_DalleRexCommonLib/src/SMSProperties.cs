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

		//----------------------------------------------------------------
		/// <summary>Whether the program talks to loggers by SMS at all (InternetSMS/EnableSMS); off when not set.</summary>
		public bool EnableSMS
		{
			get { return new ConfigFile().GetBoolean("InternetSMS", "EnableSMS", false); }
		}

		//----------------------------------------------------------------
		/// <summary>The SMS go over the Internet.</summary>
		public bool Internet
		{
			get { return GetCommsType() == ConnectionType.Internet; }
		}

		//----------------------------------------------------------------
		/// <summary>The SMS go through a GSM modem.</summary>
		public bool GSM
		{
			get { return GetCommsType() == ConnectionType.GSM; }
		}
	}
}
