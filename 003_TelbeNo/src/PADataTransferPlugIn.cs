/*
 * Exports logged flow and pressure readings as CSV files into a fixed output folder; importing is
 * not supported. The host calls ExportObject either with a network object, whose tree is walked
 * for logging functions, or with an existing and a new logging function, which are merged first.
 * Each logging function is cut into day windows based on the settings' DayCount, and each window
 * becomes one channel that is saved to its own file. The settings object is shared by the options
 * dialog, the XML load and save methods and every export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace TelbeNo
{
	public class FormatPlugin : IPlugInFileFormat
	{
		/// <summary>
		/// Code page 1252 is Windows Latin-1, which each new plug-in uses as its encoding until the
		/// host sets TextEncoding.
		/// </summary>
		private static System.Text.Encoding DEFAULT_ENCODING = System.Text.Encoding.GetEncoding(1252);

		private System.Text.Encoding m_Encoding = DEFAULT_ENCODING;
		private string m_OutputPath = "C:\\DalleRex\\Export";
		private static readonly object fileExportLock = new object();
		private FileAction m_FileAction = FileAction.Delete;
		private GALNOZOFormatPluginSettings m_Settings;

		public FormatPlugin()
		{
			m_Settings = new GALNOZOFormatPluginSettings();
		}

		public System.Text.Encoding TextEncoding
		{
			get { return m_Encoding; }
			set { m_Encoding = value; }
		}
		public string FormatID { get { return "cwcdatatimeformat"; } }
		public string DisplayName { get { return Language.String_DisplayName; } }
		public string[] FileExtensions { get { return new string[] { "CSV" }; } }
		public string FileTypeDescription { get { return Language.String_FormatDescription; } }

		public string OutputPath
		{
			get { return m_OutputPath; }
			set { m_OutputPath = value; }
		}
		public ObjectType SupportedObjectTypes { get { return ObjectType.LoggingFunction; } }

		public bool ImportSupport { get { return false; } }

		public bool ExportSupport { get { return true; } }

		public bool EnableAdvancedExportOptions { get { return true; } }
		public bool EnableMinuteOfDayExportOption { get { return true; } }
		public bool EnableSelectedLocationExportOption { get { return true; } }
		public bool EnableFrequencyExportOption { get { return true; } }
		public FileAction FileActionProperty
		{
			get { return m_FileAction; }
			set { m_FileAction = value; }
		}
		public bool CanExportAll { get { return false; } }
		public void ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn) { }

		/// <summary>
		/// Container objects such as networks, areas and sites are accepted so that ExportObject
		/// can recurse into them to find their logging functions. Every other type, including the
		/// ones listed explicitly, is rejected.
		/// </summary>
		public bool CanExport(PWObject a_PWObject)
		{
			switch (a_PWObject.DataObjectType)
			{
				case ObjectType.Communication:
				case ObjectType.PWNetwork:
				case ObjectType.AreaContainer:
				case ObjectType.Area:
				case ObjectType.SiteContainer:
				case ObjectType.Site:
				case ObjectType.LoggingFunction:
					return true;
				case ObjectType.EventLogging:
				case ObjectType.LowFlowClamp:
				case ObjectType.Alarm:
					return false;
				default:
					return false;
			}
		}

		public DialogResult ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
		{
			// m_Settings is assigned in the constructor. The dialog edits that same instance, so a
			// confirmed change applies to the next export and to the next SaveSettings.
			if (m_Settings != null) {
				GALNOZOOptionsForm form = new GALNOZOOptionsForm(m_Settings);
				return form.ShowDialog();
			} else {
				return DialogResult.OK;
			}
		}

		/// <summary>
		/// An attribute that is missing or does not parse leaves the current setting unchanged. For
		/// the unit and timestamp attributes, the catch swallows the resulting exception, including
		/// the null reference thrown when the attribute is absent.
		/// </summary>
		public void GetSettings(System.Xml.XmlElement objXmlNode)
		{
			int days = 0;
			if (objXmlNode.HasAttribute("DaysCount") && int.TryParse(objXmlNode.Attributes["DaysCount"].InnerText, out days)) {
				m_Settings.DayCount = days;
			}

			try {
				m_Settings.FlowUnit = DataUnitsType.Parse(objXmlNode.Attributes["FlowUnit"].InnerText);
			} catch { }

			try {
				m_Settings.PressureUnit = DataUnitsType.Parse(objXmlNode.Attributes["PressureUnit"].InnerText);
			} catch { }

			try {
				m_Settings.IsFilenameTimestamp = bool.Parse(objXmlNode.Attributes["TimestampFilename"].InnerText);
			} catch { }
		}

		/// <summary>
		/// These attribute names must match the ones GetSettings reads, or the saved values will
		/// not load back.
		/// </summary>
		public void SaveSettings(System.Xml.XmlElement objXmlNode)
		{
			objXmlNode.SetAttribute("DaysCount", m_Settings.DayCount.ToString());
			objXmlNode.SetAttribute("FlowUnit", m_Settings.FlowUnit.ToString());
			objXmlNode.SetAttribute("PressureUnit", m_Settings.PressureUnit.ToString());
			objXmlNode.SetAttribute("TimestampFilename", m_Settings.IsFilenameTimestamp.ToString());
		}

		public LoggingFunction[] ImportFile(string strFilename)
		{
			return new LoggingFunction[0];
		}

		/// <summary>
		/// Returns the number of files written, summed over every flow or pressure logging function
		/// under the object. Logging functions with other reading types, or with no stored data,
		/// are skipped.
		/// </summary>
		public int ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
		{
			int exportCount = 0;
			var database = objExportPlugIn.Host.GetAppInfo().Database as DalleRex.DataBaseLibrary.DataBase;

			if (CanExport(objPWObject)) {
				objPWObject.RecurseObjects((obj, data) => {
					if (obj.DataObjectType == ObjectType.LoggingFunction) {
						DalleRex.CommonData.LoggingFunction lf = database.GetLoggedData(obj);
						if (lf != null) {
							switch (lf.ReadingsType.ReadingsTypeEnum) {
								case ReadingsTypeEnum.Flow:
								case ReadingsTypeEnum.Pressure:
									exportCount += ExportData(lf);
									break;
								default:
									break;
							}
						}
					}
					return null;
				}, null);
			}
			return exportCount;
		}

		public void CheckAutoExportDates(System.DateTime a_dtOriginalStartTime, PWObject a_objPWObject)
		{
		}

		/// <summary>
		/// When earlier data exists, the new blocks are added to a clone of it, so the exported
		/// windows cover both without changing lfexisting.
		/// </summary>
		public void ExportObject(LoggingFunction lfexisting, LoggingFunction lfnew, object data)
		{
			if (lfnew == null) {
				return;
			}

			if (CanExport(lfnew)) {
				if (lfexisting != null) {
					var mergeLoggingFunction = lfexisting.Clone();
					foreach (LoggedDataBlock block in lfnew.GetDataBlocks()) {
						mergeLoggingFunction.AddDataBlock(block);
					}
					ExportData(mergeLoggingFunction);
				} else {
					ExportData(lfnew);
				}
			}
		}

		public void ExportObject(EventData evt, object data)
		{
			// no-op
		}

		public bool CanExport(LoggingFunction loggedData)
		{
			if (loggedData.Type == LoggingFunctionEnum.PressureLogging || loggedData.Type == LoggingFunctionEnum.FlowLogging) {
				return true;
			}
			return false;
		}

		bool IPlugInFileFormat.UseTimer
		{
			get { return true; }
		}

		String IPlugInFileFormat.ExportTime
		{
			get { return ""; }
		}

		/// <summary>
		/// Counts the files saved. For example, with DayCount 7, DataFinish at day 30 and DataStart
		/// at day 10, the loop adds windows [16,23], [9,16] and [2,9] after the first window
		/// [23,30], then stops when dtStart reaches day 9. After Reverse, the windows are exported
		/// oldest first.
		/// </summary>
		private int ExportData(LoggingFunction loggedData)
		{
			bool fileExists = false;
			int exportCount = 0;
			if (m_Settings.ExportAllData) {
				// Export all data
				var dateRanges = new List<DateRange>();
				DateTime dtEnd = loggedData.DataFinish.AddDays(-m_Settings.DayCount);
				DateTime dtStart = loggedData.DataFinish;
				dateRanges.Add(new DateRange() { Start = dtEnd, End = dtStart });

				// A DayCount of zero or less never moves dtStart back past DataStart, so this loop
				// only runs for a positive DayCount.
				while (m_Settings.DayCount > 0 && dtStart >= loggedData.DataStart) {
					dtEnd = dtEnd.AddDays(-m_Settings.DayCount);
					dtStart = dtStart.AddDays(-m_Settings.DayCount);
					dateRanges.Add(new DateRange() { Start = dtEnd, End = dtStart });
				}

				dateRanges.Reverse();
				foreach (DateRange range in dateRanges) {
					if (ExportData(loggedData, range.Start, range.End, ref fileExists)) {
						exportCount += 1;
					}
				}
			} else {
				// Export just the most recent few days
				if (ExportData(loggedData, loggedData.DataFinish.AddDays(-m_Settings.DayCount), loggedData.DataFinish, ref fileExists)) {
					exportCount += 1;
				}
			}
			return exportCount;
		}

		/// <summary>
		/// Returns true only when a file was saved and fileExists is still false. fileExists is
		/// passed by reference so the flag carries across all windows of one logging function.
		/// </summary>
		private bool ExportData(LoggingFunction loggedData, DateTime dataStart, DateTime dataEnd, ref bool fileExists)
		{
			// Open the appropriate file using today's date as the base
			GALNOZOFile file = GetFile(dataEnd, loggedData.SiteName, ref fileExists);
			// The hash is only used as extra text stored on the file.
			file.ExtraInformation = loggedData.FullDescription.GetHashCode().ToString();

			// See if there's a channel for this data
			String chanName = String.Format("{0} {1} {2} {3}", loggedData.Name, loggedData.MostAppropriateDataIntervalUnits, loggedData.MostAppropriateDataIntervalUnitsDesc, loggedData.ReadingsType.ToString(true));
			GALNOZOChannel chan = file.Channels.FirstOrDefault(c => c.Name == chanName);
			if (chan != null) {
				// Purge existing contents/overwrite data
				file.Channels.Remove(chan);
				chan.Values.Clear();
			} else {
				var tmpChan = new GALNOZOChannel();
				tmpChan.Name = chanName;
				tmpChan.Type = loggedData.Type.LoggingFunctionEnum == LoggingFunctionEnum.FlowLogging ? "flow" : "pressure";
				chan = tmpChan;
			}
			// Add our new data to the channel
			AddValuesToChannel(loggedData, dataStart, dataEnd, chan);
			if (chan.Values.Count > 0) {
				// Add the channel (potentially overwriting the old channel), save the file
				file.Channels.Add(chan);
				// IDs are one-based positions in the file's channel list.
				chan.ID = file.Channels.IndexOf(chan) + 1;
			}

			// A window with no readings still saves when fileExists is set. Nothing is written if
			// the output folder does not exist.
			if (file.Channels.Count > 0 || fileExists) {
				var dirInfo = new System.IO.DirectoryInfo(m_OutputPath);
				if (dirInfo.Exists) {
					file.Save(dirInfo, m_Settings);
					return !fileExists;
				}
			}
			return false;
		}

		/// <summary>
		/// The file is always new and stamped with the current local time. fileTime and
		/// isExistingFile are not used here.
		/// </summary>
		private GALNOZOFile GetFile(DateTime fileTime, string siteName, ref bool isExistingFile)
		{
			// Time stamps are always local time, don't do any fancy conversions
            DateTime now = DateTime.Now;
			return new GALNOZOFile() { TimeStamp = now, SiteName = siteName };
		}

		/// <summary>
		/// Readings come in time order from the logging function's cursor, starting at start and
		/// converted to the unit configured for flow or pressure. Values after end, and NO_VALUE
		/// gaps, are skipped but iteration continues. Values are rounded to three decimals, and a
		/// repeated timestamp keeps the later value.
		/// </summary>
		private void AddValuesToChannel(LoggingFunction loggedData, DateTime start, DateTime end, GALNOZOChannel channel)
		{
			double val = 0;
			DateTime time = start;
			var units = loggedData.Type.LoggingFunctionEnum == LoggingFunctionEnum.FlowLogging ? m_Settings.FlowUnit : m_Settings.PressureUnit;
			if (loggedData.GetFirstReading(out val, out time, start, units, true)) {
				do {
					if (time <= end && val != LoggingFunction.NO_VALUE) {
						val = Math.Round(val, 3);
						if (!channel.Values.ContainsKey(time)) {
							channel.Values.Add(time, val);
						} else {
							channel.Values[time] = val;
						}
					}
				} while (loggedData.GetNextReading(out val, out time));
			}
		}
	}

	/// <summary>
	/// A date window used by ExportData. Start is the earlier time and End the later.
	/// </summary>
	public class DateRange
	{
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
	}
}
