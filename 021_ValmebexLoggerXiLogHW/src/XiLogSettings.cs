/*
 * Holds communication timings, import and export paths, and alarm-export flags for the XiLog
 * driver, persisted in the "XiLog" section of a `ConfigFile`. The constructor calls `Load` after
 * the field initialisers have run, so those initial values act as defaults for keys absent from
 * the file. `Save` writes the same keys back through a new `ConfigFile`.
 * `GetGSMOrInternetCommunications` reads the shared SMS settings instead of this object's fields.
 */
using System;
using System.Text;

using Valmebex.Utilities;

namespace Valmebex.Logger.XiLog.HW
{
	public class XiLogSettings
	{
		//----------------------------------------------------------------
		private byte m_Port = 1;
		int m_nSendDelay = 50;
		int m_nTimeout = 10;
		int m_nReceiveDelay = 50;
		private string m_ImportPSSDir = "\\Program Files\\Valmebex";
		private string m_WINSExportPath = "\\Program Files\\Valmebex";
		private bool m_WINSExportEnabled = false;
		private bool m_blnExportAlarms = false;
		private string m_strAlarmsExportLocation = "\\Program Files\\Valmebex";

		//----------------------------------------------------------------
		public XiLogSettings()
		{
			// Runs after the field initialisers, so their values are the fallbacks for missing
			// keys.
			Load();
		}

		//----------------------------------------------------------------
		public byte Port
		{
			get {return m_Port;}
			set {m_Port = value;}
		}

		//----------------------------------------------------------------
		public string AlarmsExportLocation
		{
			get {return m_strAlarmsExportLocation;}
			set {m_strAlarmsExportLocation = value;}
		}

		//----------------------------------------------------------------
		public bool ExportAlarms
		{
			get {return m_blnExportAlarms;}
			set {m_blnExportAlarms = value;}
		}

		//----------------------------------------------------------------
		public int SendDelay
		{
			get {return m_nSendDelay;}
			set {m_nSendDelay = value;}
		}

		//----------------------------------------------------------------
		public int ReceiveDelay
		{
			get {return m_nReceiveDelay;}
			set {m_nReceiveDelay = value;}
		}

		//----------------------------------------------------------------
		public int Timeout
		{
			get {return m_nTimeout;}
			set {m_nTimeout = value;}
		}

		//----------------------------------------------------------------
		public string ImportPSSDir
		{
			get {return m_ImportPSSDir;}
			set {m_ImportPSSDir = value;}
		}

		//----------------------------------------------------------------
		public string WINSExportPath
		{
			get {return m_WINSExportPath;}
			set {m_WINSExportPath = value;}
		}

		//----------------------------------------------------------------
		public bool WINSExportEnabled
		{
			get {return m_WINSExportEnabled;}
			set {m_WINSExportEnabled = value;}
		}

		//----------------------------------------------------------------
		public void Load()
		{
			ConfigFile config = new ConfigFile();
			// Port falls back to a literal 1, while the other settings fall back to their current
			// values. A later `Load` therefore resets Port to 1 when its key is missing, but keeps
			// any in-memory changes to the rest.
			m_Port = config.GetByte("XiLog","Port",1);
			SendDelay			= config.GetInteger("XiLog", "SendDelay", SendDelay);
			ReceiveDelay		= config.GetInteger("XiLog", "ReceiveDelay", ReceiveDelay);
			Timeout				= config.GetInteger("XiLog", "Timeout", Timeout);
			ImportPSSDir		= config.GetString("XiLog", "ImportPSSDir", ImportPSSDir);
			WINSExportPath		= config.GetString("XiLog", "WINSExportPath", WINSExportPath);
			WINSExportEnabled	= config.GetBoolean("XiLog", "WINSExportEnabled", WINSExportEnabled);
			ExportAlarms			= config.GetBoolean("XiLog", "ExportAlarms", ExportAlarms);
			// The key is "ExportAlarmsLocation", not the property name; `Save` uses the same key,
			// so the two stay in step.
			AlarmsExportLocation	= config.GetString("XiLog", "ExportAlarmsLocation", AlarmsExportLocation);
		}

		//----------------------------------------------------------------
		public void Save()
		{
			// Writes every property under the same section and keys that `Load` reads.
			ConfigFile config = new ConfigFile();
			config.SetByte("XiLog","Port",Port);
			config.SetInteger("XiLog", "SendDelay", SendDelay);
			config.SetInteger("XiLog", "ReceiveDelay", ReceiveDelay);
			config.SetInteger("XiLog", "Timeout", Timeout);
			config.SetString("XiLog", "ImportPSSDir", ImportPSSDir);
			config.SetString("XiLog", "WINSExportPath", WINSExportPath);
			config.SetBoolean("XiLog", "WINSExportEnabled", WINSExportEnabled);
			config.SetBoolean("XiLog", "ExportAlarms", ExportAlarms);
			config.SetString("XiLog", "ExportAlarmsLocation", AlarmsExportLocation);
		}

		//----------------------------------------------------------------
		public CommsType GetGSMOrInternetCommunications()
		{
			// GSM maps to GPRS and Internet to Internet; any other connection type throws with a
			// localised message.
			switch(DalleRex.CommonLib.SMSProperties.GetCommsType())
			{
				case DalleRex.CommonLib.SMSProperties.ConnectionType.GSM:
					return CommsType.GPRS;
				case DalleRex.CommonLib.SMSProperties.ConnectionType.Internet:
					return CommsType.Internet;
				default: 
				{
					throw new Exception(XiLogRes.GetResourceString("srErrSMSNotEnabled"));
				}
			}
		}
	}
}
