/*
 * Moves XiLog logger settings between a XiLogProperties object and the shared LoggerConfig form
 * kept in a database or XML, and imports settings from a sectioned text file. The static Load and
 * Save methods of XiLogConfig each build a short-lived config bound to a database and a properties
 * object. Save copies the properties into the base fields and channel list, then hands the config
 * to the database. Load fetches config data by database object or file name, and LoadEx copies the
 * base fields back. XiLogHostImporter reads "[Heading]" groups of "key=value" lines and maps the
 * named groups and the numbered channel groups onto a new XiLogProperties.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Logger.XiLog.HW.Sensors;
using Valmebex.Logger.XiLog.HW.Utilities;
using Microsoft.Win32;

namespace DalleRex.Logger.XiLog.DB
{
	public class XiLogConfig : LoggerConfig
	{
		private DataBase m_Database;
		/// <summary>
		/// The properties being loaded into or saved from; the LoggerProps getter creates an empty
		/// one on first use, but Save and SaveXMLLoggerConfigSection test this field directly and
		/// do nothing while it is null.
		/// </summary>
		private XiLogProperties m_LoggerProps;
		/// <summary>
		/// When set, Load reads config from this database object instead of m_Filename, and LoadEx
		/// takes the logger name and phone number from it.
		/// </summary>
		private PWObject m_pw;
		/// <summary>
		/// True only while Save runs, and reset in its finally block, so SetLoggerDescription skips
		/// reloading the logger type from the description Save is writing.
		/// </summary>
		private bool m_Saving = false;
		/// <summary>
		/// Set only by LoadDatabaseSpecific; it limits LoadEx to the phone number and stops the XML
		/// section and the logger type from overwriting the properties.
		/// </summary>
		private bool m_DBSpecific = false;
		public static string XILOG_LOGGER_FAMILY = "XiLog";

	private string m_Filename = "";
	public XiLogConfig()
	{
	}

		/// <summary>
		/// Fills this config from the database object at once; m_Database is not stored, so
		/// Database stays null and Save on this instance writes nothing back.
		/// </summary>
		public XiLogConfig(DataBase db, PWObject pwPWObject)
			: base()
		{
			db.GetConfigData(pwPWObject, this);
		}

		public XiLogConfig(DataBase db)
		{
			m_Database = db;
		}

		/// <summary>
		/// props must not be null, because its Name goes to the base constructor.
		/// </summary>
		public XiLogConfig(DataBase db, XiLogProperties props)
			: base(props.Name)
		{
			m_Database = db;
			m_LoggerProps = props;
		}

		public DataBase Database
		{
			get { return m_Database; }
		}

		public XiLogProperties LoggerProps
		{
			get 
			{ 
				if (m_LoggerProps == null)
				{
					m_LoggerProps = new XiLogProperties();
				}
				return m_LoggerProps; 
			}
		}

		/// <summary>
		/// Save first fills the base fields and channels from props, and writes to the database if
		/// one is bound, so that CreateXmlDoc serializes the current values.
		/// </summary>
		public XmlDocument CreateXmlDoc(XiLogProperties props)
		{
			m_LoggerProps = props;
			Save();
			return CreateXmlDoc();
		}

	public bool IsDBSpecific { get { return m_DBSpecific; } }

		public bool IsSaving
		{
			get 
			{
				return m_Saving; 
			}
		}

		public static bool Exists(string loggerName, DataBase db)
		{
			return 
				db.Manager.FindObject(loggerName,ObjectType.Logger, null, false) != null;
		}

		/// <summary>
		/// Builds an unbound config: LoadXMLData parses the document into the base fields, then
		/// LoadEx copies them into the new properties object.
		/// </summary>
		public static XiLogProperties Load(XmlDocument doc)
		{
			XiLogConfig cfg = new XiLogConfig();
			cfg.m_LoggerProps = new XiLogProperties();
			cfg.LoadXMLData(doc);
			cfg.LoadEx();

			return cfg.m_LoggerProps;
		}

		public static XiLogProperties Load(DataBase db, string fileName)
		{
			XiLogProperties props = new XiLogProperties();
		
			Load(props, db, fileName);
			return props;
		}

		/// <summary>
		/// Returns what Load returns; LoadEx returns true, so a failure shows up as an exception
		/// from GetConfigData or from parsing.
		/// </summary>
		public static bool Load(XiLogProperties logger, DataBase db, string fileName)
		{
			XiLogConfig cfg = new XiLogConfig(db, logger);
			cfg.m_Filename = fileName;
			return cfg.Load();
		}

		/// <summary>
		/// Throws before any config is built when db is null; pw selects the database-object path
		/// in Load.
		/// </summary>
		public static bool Load(XiLogProperties logger, DataBase db, PWObject pw)
		{
			if (db == null)
			{
				throw(new Exception(XiLogRes.GetResourceString("srNoDatabase")));
			}
			XiLogConfig cfg = new XiLogConfig(db, logger);
			cfg.m_pw = pw;
			return cfg.Load();
		}

		/// <summary>
		/// Always successfull.
		/// If there is a database config for the logger, it will be loaded.
		/// </summary>
		public static void LoadDatabaseSpecific(XiLogProperties props, DataBase db)
		{
			// An empty name skips the lookup, and a name with no matching Logger object leaves
			// props untouched.
			if (props.Name.Length > 0)
			{
				PWObject obj = db.FindObject(props.Name, ObjectType.Logger, null, false);
				if (obj != null)
				{
					XiLogConfig cfg = new XiLogConfig(db, props);
					cfg.m_DBSpecific = true;
					db.GetConfigData(obj, cfg);
					cfg.Load();
				}
			}
		}

		public static void Save(XiLogProperties logger, DataBase db)
		{
			Save(logger, db, true);
		}

		/// <summary>
		/// A null database returns without saving anything.
		/// </summary>
		public static void Save(XiLogProperties logger, DataBase db, bool checkPhoneNumber)
		{
			if (db == null)
			{
				return;
			}
			XiLogConfig cfg = new XiLogConfig(db, logger);
			cfg.Save();
		}


		private void Save()
		{
			if (m_LoggerProps == null)
			{
				return;
			}
			m_Saving = true;
			try
			{
			SiteName = LoggerProps.Name;
			SoftwareVersion = LoggerProps.SoftwareVersion.ToString();
			LoggerFamily = XILOG_LOGGER_FAMILY;
			Notes = LoggerProps.Notes;
			SerialNumber = LoggerProps.SerialNumber;
			LoggerDescription  = LoggerProps.LoggerTypeName;
			PhoneNumber = LoggerProps.PhoneNumber;
			SaveChannels();
			AcceptChanges();

			if (Database != null)
			{
				Database.SetConfigData(this);
			}
			m_Saving = false;
			}
			finally
			{
				m_Saving = false;
			}
		}

		/// <summary>
		/// One XiLogChannelConfig per channel, digital before analogue, so the Channels list holds
		/// entries in that order.
		/// </summary>
		private void SaveChannels()
		{
			if (m_LoggerProps == null)
			{
				return;
			}
			foreach (DigitalChannelProperties dChannel in LoggerProps.DigitalChannels)
			{
				XiLogChannelConfig cc = new XiLogChannelConfig(this, dChannel);
				Channels.Add(cc);
			}
			foreach (AnalogueChannelProperties aChannel in LoggerProps.AnalogueChannels)
			{
				XiLogChannelConfig cc = new XiLogChannelConfig(this, aChannel);
				Channels.Add(cc);
			}
		}

		/// <summary>
		/// Database must be non-null here, since both branches call through it before LoadEx copies
		/// the values.
		/// </summary>
		private bool Load()
		{
			if (m_pw != null)
			{
				Database.GetConfigData(m_pw, this);
			}
			else
			{
				Database.GetConfigData(m_Filename, this);
			}
			
			return LoadEx();
		}

		private bool LoadEx()
		{
			// Load the common values into the properties
			LoggerProps.PhoneNumber = PhoneNumber;
			// In database-specific mode only the phone number above is taken; name, type, version,
			// notes and serial number keep their current values.
			if (!m_DBSpecific)
			{
				LoggerProps.LoggerTypeName = LoggerDescription;
				// A database object overrides both SiteName and the stored phone number with its
				// own name and number.
				if (m_pw != null)
				{
					LoggerProps.Name = m_pw.Name;
					LoggerProps.PhoneNumber = m_pw.PhoneNumber;
				}
				else
				{
					LoggerProps.Name = SiteName;
				}
				// Parsed with the LanguageConversion number format; a string that format cannot
				// read makes double.Parse throw out of Load.
				if (!string.IsNullOrEmpty(SoftwareVersion))
				{
					LanguageConversion lc = new LanguageConversion();
					LoggerProps.SoftwareVersion.Version = (double.Parse(SoftwareVersion,lc.NumberFormat));
				}

				LoggerProps.Notes = Notes;
				LoggerProps.SerialNumber = SerialNumber;
			}

			// Clears dirty flags so the values just loaded do not count as user edits.
			LoggerProps.ClearDirtyFlags();

			return true;
		}

		protected override void SetLoggerDescription(string description)
		{
			base.SetLoggerDescription (description);
			// Skipped while saving, because Save itself sets the description from the properties'
			// type name, and skipped in database-specific mode so the loaded type is kept.
			if (!m_DBSpecific && !m_Saving)
			{
				LoggerProps.LoadType(description,false);
			}
		}

		protected override void SaveXMLLoggerConfigSection(XmlElement e)
		{
			if (m_LoggerProps == null)
			{
				return;
			}
			try
			{
				LoggerProps.SaveXml(e, this.XMLDocument);
				GC.Collect();
			}
			catch(Exception ex)
			{
				// Any failure is rethrown as a new exception whose message is the resource text
				// followed by ex.Message; the original exception is not attached.
				throw(new Exception(XiLogRes.GetResourceString("srDatabaseError") + ex.Message));
			}
		}

		protected override void LoadXMLLoggerConfigSection(XmlElement e)
		{
			try
			{
				// The base section is read first; in database-specific mode the properties keep
				// their own values.
				base.LoadXMLLoggerConfigSection (e);
				if (!m_DBSpecific) 
				{
					LoggerProps.LoadXml(e, this.XMLDocument);
				}
			}
			catch(Exception ex)
			{
				throw(new Exception(XiLogRes.GetResourceString("srDatabaseError") + ex.Message));
			}
		}

		public override string GetCustomSectionName()
		{
			return "Properties";
		}

		public override Type GetChannelConfigType()
		{
			return typeof(XiLogChannelConfig);
		}

		/// <summary>
		/// Builds the constructor arguments for XiLogChannelConfig: (this, channel) when the
		/// element has children and an "id" attribute that matches a channel ID exactly, otherwise
		/// just (this). With duplicate IDs the first channel in LoggerProps.Channels wins.
		/// </summary>
		public override object[] GetChannelArgs(XmlElement e)
		{
			ChannelProperties channelProperties = null;

			if (e.ChildNodes.Count > 0)
			{
				XmlNode attrID = e.GetAttributeNode("id"); 

				if (attrID != null)
				{
					string id = attrID.Value;

					foreach(ChannelProperties cp in LoggerProps.Channels)
					{
						if (id == cp.ID)
						{
							channelProperties = cp;
							break;
						}
					}
				}
			}

			if (channelProperties != null)
			{
				return new object[]{this, channelProperties};
			}
			else
			{
				return new object[]{this};
			}
		}

		public override bool GetCustomLoggerInfo(string strMessage, ref ArrayList arData)
		{
			base.GetCustomLoggerInfo (strMessage, ref arData);
			string strMsg = strMessage.ToLower();
			// The message is lower-cased first, so "GetReportSiteDetails" matches; the method
			// returns true for every message.
			if (strMsg == "getreportsitedetails")
			{
				LoggerProps.GetValues(arData);
			}
			return true;
		}

		/// <summary>
		/// Writes under HKEY_CURRENT_USER, appending subKey when it is not null, and creates the
		/// key when it cannot be opened for writing.
		/// </summary>
		public static void SaveRegistyItem(string subKey, string itemName, string item)
		{
			string path = @"SOFTWARE\Valmebex\XiLog Logger";
			if (subKey != null)
			{
				path += @"\" + subKey;
			}

			RegistryKey k = Registry.CurrentUser.OpenSubKey(path, true);
			if (k == null)
			{
				k = Registry.CurrentUser.CreateSubKey(path);
			}
			if (k != null)
			{
				k.SetValue(itemName, item);
			}
		}

		/// <summary>
		/// Returns null when the key or value is missing or the value is not a string; any
		/// exception is swallowed and also gives null.
		/// </summary>
		public static string GetRegistyItem(string subKey, string itemName)
		{
			string item = null;
			try
			{
				string path = @"SOFTWARE\Valmebex\XiLog Logger";
				if (subKey != null)
				{
					path += @"\" + subKey;
				}
				RegistryKey k = Registry.CurrentUser.OpenSubKey(path);
				if (k != null)
				{
					object val = k.GetValue(itemName, item);
					if (val != null)
					{
						item = val as string;
					}
				}
			}
			catch{}

			return item;
		}

	}

	public class XiLogHostImporter
	{
		/// <summary>
		/// Headings and keys are upper-cased on the way in, so lookups ignore case; a repeated key
		/// in one group overwrites the earlier value.
		/// </summary>
		private class Group
		{
			private Hashtable m_Items = new Hashtable();
			public string Heading;

			public Group(string heading)
			{
				Heading = heading.ToUpper();
			}

			public void Add(string id, string itemText)
			{
				m_Items[id.ToUpper()] = itemText;
			}

		public string GetItemString(string id)
		{
			string s = m_Items[id.ToUpper()] as string;
			if (s == null)
			{
				return "";
			}
			return s;
		}

		/// <summary>
		/// Only a leading '1' counts as true: "1" and "10" give true, while "0", "true" and a
		/// missing key give false.
		/// </summary>
		public bool GetItemBool(string id)
		{
			string s = GetItemString(id);
			if (s.Length == 0)
			{
				return false;
			}
			if (s[0] == '1')
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A missing or unparsable value gives 0 rather than an exception.
		/// </summary>
		public double GetItemDouble(string id)
		{
			string s = GetItemString(id);
			if (s.Length == 0)
			{
				return 0;
			}
			try
			{
				LanguageConversion lc = new LanguageConversion();
				return double.Parse(s, lc.NumberFormat);
			}
			catch{}
			return 0;
		}

		public int GetItemInt(string id)
		{
			// The cast truncates toward zero: "2.9" gives 2 and "-2.9" gives -2.
			return (int)GetItemDouble(id);
		}

			/// <summary>
			/// A missing key looks up an empty string; the result may be null, which ProcessCommon
			/// checks.
			/// </summary>
			public DataUnit GetDataUnit(string id)
			{
				return DataUnits.LookUp(GetItemString(id));
			}

			/// <summary>
			/// Reads "H:M:S:ms" on January 1 of the current year, so "14:30" gives 14:30:00.000 and
			/// parts past the fourth are ignored. A missing key gives DateTime.Now, while a
			/// non-numeric part or an out-of-range value such as hour 25 throws.
			/// </summary>
			public DateTime GetItemTime(string id)
			{
				string s = GetItemString(id);
				if (s.Length == 0)
				{
					return DateTime.Now;
				}
				int hour = 0, min = 0, sec = 0, milSec = 0;
				string[] parts = s.Split(':');
				for (int i = 0; i < parts.Length; i++)
				{
					switch(i)
					{
						case 0:
							hour = Int32.Parse(parts[0]);
							break;
						case 1:
							min = Int32.Parse(parts[1]);
							break;
						case 2:
							sec = Int32.Parse(parts[2]);
							break;
						case 3:
							milSec = Int32.Parse(parts[3]);
							break;
					}
				}

				return new DateTime(DateTime.Now.Year,1,1,hour,min,sec,milSec);
			}

		}

		/// <summary>
		/// Groups in file order; GetGroup returns the first match, so a repeated heading's later
		/// group is never read.
		/// </summary>
		private ArrayList m_Groups = new ArrayList();
		/// <summary>
		/// Null before the first heading, so key=value lines above it are dropped.
		/// </summary>
		private Group m_CurrentGroup;
		private XiLogProperties m_Properties;

		public XiLogHostImporter()
		{
		}

		public XiLogProperties Properties
		{
			get {return m_Properties;}
		}


		/// <summary>
		/// Throws when the file is missing; returns false when it has no groups or when the
		/// [General] group or its LoggerType is absent.
		/// </summary>
		public bool Import(string strFilePath)
		{
			if (!File.Exists(strFilePath))
			{
				throw(new Exception(string.Format(XiLogRes.GetResourceString("srFileDoesNotExist"), strFilePath)));
			}
			using (StreamReader sr = new StreamReader(strFilePath))
			{
				while (sr.Peek() >= 0) 
				{
					string s = sr.ReadLine();
					if (s == null)
					{
						break;
					}
					// Only trailing spaces are removed; leading spaces and tabs stay part of the
					// key or value.
					s = s.TrimEnd(new char[]{' '});
					Process(s);
				}
			}

			if (m_Groups.Count == 0)
			{
				return false;
			}

			if (!ProcessConfigItems())
			{
				return false;
			}
			// If the file name without the extension consists only of
			// digits and '+', it is taken as the logger's phone number.
			if (m_Properties != null)
			{
				int d = -1;
				int dot = -1;

				// Scans backward to the last '\' or '/'; dot ends on the leftmost '.' after it.
				// For "C:\logs\+441234.cfg" the name is "+441234" and becomes the phone number,
				// and "a.b.cfg" yields "a". Index 0 is never checked, so a path with no separator
				// sets nothing.
				for (int i = strFilePath.Length-1; i > 0; i--)
				{
					switch (strFilePath[i])
					{
						case '.':
							dot = i;
							break;
						case '\\':
						case '/':
							d = i + 1;
							i = 0;
							break;
					}
				}

				if (d != -1 && dot != -1)
				{
					string s = strFilePath.Substring(d, dot - d);
					try
					{
						bool isPhoneNumber = false;
						foreach (char c in s)
						{
							// isPhoneNumber becomes true on any character other than a digit or
							// '+', and the number is stored only while it stays false.
							if (!Char.IsDigit(c) && (c != '+'))
							{
								isPhoneNumber = true;
								break;
							}
						}
						if (!isPhoneNumber)
						{
							m_Properties.PhoneNumber = s;
						}
					}
					catch
					{
					}
				}
			}
			return true;
		}

		private void Process(string strLine)
		{
			if (strLine == null)
			{
				return;
			}
			if (strLine.Length == 0)
			{
				return;
			}

			// The whole line, brackets and any trailing text included, becomes the heading, so
			// GetGroup must be passed the bracketed form.
			if (strLine[0] == '[')
			{
				// start of a new group
				m_CurrentGroup = new Group(strLine);
				m_Groups.Add(m_CurrentGroup);
				return;
			}
			// process a regular line in the current group
			if (m_CurrentGroup == null)
			{
				return;
			}
			if (strLine.IndexOf('=') == -1)
			{
				return;
			}
			// Keys are not trimmed, so "Key = v" stores key "KEY " that the lookups do not match;
			// a line with two '=' such as "a=b=c" stores key "A" with an empty value.
			string[] comp = strLine.Split('=');
			if (comp.Length == 2)
			{
				m_CurrentGroup.Add(comp[0],comp[1]);
			}
			else
			{
				m_CurrentGroup.Add(comp[0],"");
			}
		}

		/// <summary>
		/// Any exception clears m_Properties and is rethrown, so Properties is null after a failed
		/// import; every group but [General] is optional.
		/// </summary>
		private bool ProcessConfigItems()
		{
			try
			{
				Group group = GetGroup("[General]");
				if (group == null)
				{
					return false;
				}
				string loggerType = group.GetItemString("LoggerType");
				if (loggerType.Length == 0)
				{
					return false;
				}

				// The channel lists walked by ProcessDigitalChannels and ProcessAnalogueChannels
				// are the ones on this new object.
				m_Properties = new XiLogProperties(loggerType);
				m_Properties.Name = MakeValidName(group.GetItemString("SiteName"));
				m_Properties.Notes = group.GetItemString("SiteNotes");
				m_Properties.Commissioning = group.GetItemBool("CommissioningModeEnabled");
				m_Properties.PressureRating = group.GetItemDouble("PressureRating");

				group = GetGroup("[Schedule]");
				if (group != null)
				{
					m_Properties.FlagMTT = group.GetItemBool("DailyMessageTransmissionEnabled");
					m_Properties.TimeMTT = group.GetItemTime("DailyMessageTransmissionTime");

					m_Properties.FlagMRT = group.GetItemBool("DailyMessageReceptionEnabled");
					m_Properties.TimeMRT = group.GetItemTime("DailyMessageReceptionTime");
				}

				group = GetGroup("[Standby]");
				if (group != null)
				{
					m_Properties.Standby.Start = group.GetItemTime("StandbyModeOnTime");
					m_Properties.Standby.End = group.GetItemTime("StandbyModeOffTime");
					m_Properties.Standby.Days.Mask = group.GetItemString("StandbyModeDays");
				}

				group = GetGroup("[Events]");
				if (group != null)
				{
					m_Properties.EventWindow.Start = group.GetItemTime("DiurnalEventsOnTime");
					m_Properties.EventWindow.End = group.GetItemTime("DiurnalEventsOffTime");
					m_Properties.EventWindow.Days.Mask = group.GetItemString("DiurnalEventsDays");
				}

				group = GetGroup("[Alarms]");
				if (group != null)
				{
					m_Properties.AlarmNumber1 = group.GetItemString("AlarmPhoneNumber1");
					m_Properties.AlarmNumber2 = group.GetItemString("AlarmPhoneNumber2");
					m_Properties.AlarmStandby = group.GetItemInt("AlarmStandbyModeDuration");
				}

				group = GetGroup("[Users]");
				if (group != null)
				{
					m_Properties.HostNumber1 = group.GetItemString("HostPhoneNumber1");
				}

				if (!ProcessDigitalChannels())
				{
					return false;
				}
				if (!ProcessAnalogueChannels())
				{
					return false;
				}

			}
			catch
			{
				m_Properties = null;
				throw;
			}

			return true;
		}

		/// <summary>
		/// Each listed character becomes a space, so "A/B:C" becomes "A B C".
		/// </summary>
		private static string MakeValidName(string srcName)
		{
			string s = srcName;
			char[] invalidChars = new char[]{'\\', '/', ':', '*', '?', '"', '<', '>', '|', ','};
			foreach (char c in invalidChars)
			{
				s = s.Replace(c, ' ');
			}
			return s;
		}

		/// <summary>
		/// Comparison ignores case but expects the brackets, as in "[General]".
		/// </summary>
		private Group GetGroup(string heading)
		{
			foreach (Group group in m_Groups)
			{
				if (string.Compare(group.Heading, heading, true) == 0)
				{
					return group;
				}
			}
			return null;
		}

		private bool ProcessDigitalChannels()
		{
			if (m_Properties == null)
			{
				return false;
			}

			// n counts from 1 in list order, so the first digital channel reads [ChannelD1]; a
			// channel with no group keeps its defaults.
			int n = 1;
			foreach (DigitalChannelProperties cal in m_Properties.DigitalChannels)
			{
				Group group = GetGroup(string.Format("[ChannelD{0}]",n));
				if (group != null)
				{
					ProcessCommon(cal, group);

					int i = group.GetItemInt("SensorIndex");
					// A missing SensorIndex reads as 0, which passes this test and looks up sensor
					// 0.
					if (i >= 0)
					{
						cal.Sensor = DigitalSensors.Instance.LookUp(i);
					}
					cal.FCAL_A = (float)group.GetItemDouble("SensorFCAL1Value");
					cal.FCAL_B = (float)group.GetItemDouble("SensorFCAL2Value");
				}
				n++;
			}


			return true;
		}

		private bool ProcessAnalogueChannels()
		{
			if (m_Properties == null)
			{
				return false;
			}

			// Same numbering as the digital channels: the first analogue channel reads
			// [ChannelA1], and a channel without a group is left unchanged.
			int n = 1;
			foreach (AnalogueChannelProperties cal in m_Properties.AnalogueChannels)
			{
				Group group = GetGroup(string.Format("[ChannelA{0}]",n));
				if (group != null)
				{
					ProcessCommon(cal, group);

					int i = group.GetItemInt("SensorIndex");
					if (i >= 0)
					{
						cal.Sensor = AnalogueSensors.Instance.LookUp(i);
					}
					cal.BaseValue = (float)group.GetItemDouble("SensorGroundLevelValue");
					cal.ZeroOffset = (float)group.GetItemDouble("SensorZeroOffsetValue");
					cal.Sensitivity = (float)group.GetItemDouble("SensorSensitivityValue");
					cal.Span = (float)group.GetItemDouble("SensorSpanValue");
				}
				n++;
			}

			return true;
		}

		/// <summary>
		/// Fields shared by both channel kinds; a missing key sets false or 0 over the current
		/// value, but the units change only when the lookup finds a unit.
		/// </summary>
		private void ProcessCommon(ChannelProperties props, Group grp)
		{
			props.Enabled = grp.GetItemBool("LoggingEnabled");
			props.LoggingFunction = props.LookupDescription(grp.GetItemString("ChannelDescription"));
			DataUnit u = grp.GetDataUnit("UnitsDescription");
			if (u != null)
			{
				props.Units = u;
			}
			props.DailyReports = grp.GetItemBool("DailyReportsEnabled");

			props.Events.DailyEvents.HighEnabled = grp.GetItemBool("DailyEventsHighThresholdEnabled");
			props.Events.DailyEvents.LowEnabled = grp.GetItemBool("DailyEventsLowThresholdEnabled");
			props.Events.DailyEvents.HighThreshold = (float)grp.GetItemDouble("DailyEventsHighThreshold");
			props.Events.DailyEvents.LowThreshold = (float)grp.GetItemDouble("DailyEventsLowThreshold");
			props.Events.DailyEvents.SendAlarmHigh = grp.GetItemBool("DailyEventsHighThresholdAlarmEnabled");
			props.Events.DailyEvents.SendAlarmLow = grp.GetItemBool("DailyEventsLowThresholdAlarmEnabled");
			props.Events.DailyEvents.Deadband = (float)grp.GetItemDouble("DailyEventsThresholdDeadband");
			props.Events.DailyEvents.Debounce = (short)grp.GetItemInt("DailyEventsAlarmDebounceTime");
			props.Events.DailyEvents.SendAlarmClearHigh = grp.GetItemBool("DailySendAlarmClearWhenHighAlarmEnds");
			props.Events.DailyEvents.SendAlarmClearLow = grp.GetItemBool("DailySendAlarmClearWhenLowAlarmEnds");

			props.Events.WindowedEvents.HighEnabled = grp.GetItemBool("DiurnalEventsHighThresholdEnabled");
			props.Events.WindowedEvents.LowEnabled = grp.GetItemBool("DiurnalEventsLowThresholdEnabled");
			props.Events.WindowedEvents.HighThreshold = (float)grp.GetItemDouble("DiurnalEventsHighThreshold");
			props.Events.WindowedEvents.LowThreshold = (float)grp.GetItemDouble("DiurnalEventsLowThreshold");
			props.Events.WindowedEvents.SendAlarmHigh = grp.GetItemBool("DiurnalEventsHighThresholdAlarmEnabled");
			props.Events.WindowedEvents.SendAlarmLow = grp.GetItemBool("DiurnalEventsLowThresholdAlarmEnabled");
			props.Events.WindowedEvents.Deadband = (float)grp.GetItemDouble("DiurnalEventsThresholdDeadband");
			props.Events.WindowedEvents.Debounce = (short)grp.GetItemInt("DiurnalEventsAlarmDebounceTime");
			props.Events.WindowedEvents.SendAlarmClearHigh = grp.GetItemBool("DiurnalSendAlarmClearWhenHighAlarmEnds");
			props.Events.WindowedEvents.SendAlarmClearLow = grp.GetItemBool("DiurnalSendAlarmClearWhenLowAlarmEnds");

		}

	}

	public class XilogLoggingFunction : LoggingFunction
	{
		
		public int		m_Channel;
		/// <summary>
		/// Defaults to true, marking the channel as digital until it is set otherwise.
		/// </summary>
		public bool		m_IsDigitalChannel = true;

		public XilogLoggingFunction()
		{

		}
	}


}
