/*
 * Tests that XiLog site configuration is saved and loaded, that SMS reports are parsed, and that
 * PSS files are imported. Site() builds one fixed set of properties, and AssertSite checks each of
 * them. A round trip through the database or an XML document must therefore bring back every value
 * and leave the object not dirty. Each test uses its own temp folder as the database folder, with
 * DALLEREX_CONFIG pointing at a settings file inside it; Dispose undoes both. SMS reports go to an
 * XiLogLogger, whose report events save into an SMSLoggingData that then yields logging functions.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.Logger.XiLog.DB;
using Valmebex.Logger;
using Valmebex.Logger.XiLog;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Logger.XiLog.HW.Sensors;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 005: XiLog site configuration in the program's database and in XML, SMS data reports and alarms through the
	/// XiLog driver (021 over SMS), and the PSS host-file import.
	/// </summary>
	public class XiLogDBTests : IDisposable
	{
		/// <summary>
		/// Created at once, since the database and the PSS files are written into it.
		/// </summary>
		private readonly TempFolder m_objFolder = new TempFolder("xilogdb-", true);
		private readonly TempSettings m_objSettings;

		public XiLogDBTests()
		{
			// Only the path is set; no settings text is written.
			m_objSettings = new TempSettings(Path.Combine(m_objFolder.Folder, "settings.xml"));
		}

		public void Dispose()
		{
			// The variable is restored before the folder is deleted.
			m_objSettings.Dispose();
			m_objFolder.Dispose();
		}

		/// <summary>
		/// Sets one value of each kind: text, numbers, a flag, a software version, the first
		/// analogue channel's function, description, span and daily high threshold, and the second
		/// digital channel's FCAL_A.
		/// </summary>
		private static XiLogProperties Site()
		{
			XiLogProperties objProps = new XiLogProperties("XiLog 4");
			objProps.Name = "Reservoir 2";
			objProps.Notes = "valve house";
			objProps.PhoneNumber = "07700900123";
			objProps.HostNumber1 = "07700900999";
			objProps.AlarmStandby = 30;
			objProps.FlagMTT = true;
			objProps.SoftwareVersion.Version = 3.2;
			AnalogueChannelProperties objPressure = objProps.AnalogueChannels[0];
			objPressure.LoggingFunction = LoggingFunctionEnum.PRESSURE;
			objPressure.ChannelDescription = "Inlet";
			objPressure.Span = 10;
			objPressure.Events.DailyEvents.HighThreshold = 5.5f;
			objProps.DigitalChannels[1].FCAL_A = 0.25f;
			return objProps;
		}

		/// <summary>
		/// Checks every value Site() sets, in the same order. IsDirty must be false, so loading
		/// does not count as a change.
		/// </summary>
		private static void AssertSite(XiLogProperties a_objProps)
		{
			Assert.Equal("XiLog 4", a_objProps.LoggerTypeName);
			Assert.Equal(new object[] { "Reservoir 2", "valve house", "07700900123", "07700900999", 30, true, 3.2 },
				new object[] { a_objProps.Name, a_objProps.Notes, a_objProps.PhoneNumber, a_objProps.HostNumber1, a_objProps.AlarmStandby, a_objProps.FlagMTT, a_objProps.SoftwareVersion.Version });
			AnalogueChannelProperties objPressure = a_objProps.AnalogueChannels[0];
			Assert.Equal(new object[] { LoggingFunctionEnum.PRESSURE, "Inlet", 10f, 5.5f, 0.25f },
				new object[] { objPressure.LoggingFunction, objPressure.ChannelDescription, objPressure.Span, objPressure.Events.DailyEvents.HighThreshold, a_objProps.DigitalChannels[1].FCAL_A });
			Assert.False(a_objProps.IsDirty);
		}

		[Fact]
		public void SiteConfiguration_IsSavedToTheDatabaseAndXmlAndLoadedBack()
		{
			using (AppMainForm objForm = new AppMainForm(m_objFolder.Folder))
			{
				DataBase objDataBase = objForm.DataBase;
				// Save creates the site record, which is then found again by its name.
				XiLogConfig.Save(Site(), objDataBase);

				PWObject objSite = objDataBase.FindSite("Reservoir 2");
				Assert.Equal(XiLogConfig.XILOG_LOGGER_FAMILY, objSite.LoggerFamily);
				XiLogProperties objLoaded = new XiLogProperties();
				// Load fills an empty properties object from the site's record and must return
				// true.
				Assert.True(XiLogConfig.Load(objLoaded, objDataBase, objSite));
				AssertSite(objLoaded);

				// the channel records and the logging functions they declare (a pressure channel: 15-minute, daily min and max)
				XiLogConfig objRecord = (XiLogConfig)objDataBase.GetConfigData(objSite, typeof(XiLogConfig));
				// A1 is the first analogue channel, the one Site() set to pressure.
				XiLogChannelConfig objChannel = objRecord.Channels.Cast<XiLogChannelConfig>().Single(c => c.ID == "A1");
				// Channels are stored digital first, D1 and D2, then A1 and A2.
				Assert.Equal(new[] { "D1", "D2", "A1", "A2" }, objRecord.Channels.Cast<ChannelConfig>().Select(c => c.ID));
				// A pressure channel declares three functions: readings every 900 seconds (15
				// minutes), and a minimum and maximum every 86400 seconds (one day).
				Assert.Equal(new[] { ReadingsTypeEnum.Pressure + " 900", ReadingsTypeEnum.Minimum + " 86400", ReadingsTypeEnum.Maximum + " 86400" },
					objChannel.LoggingFunctions.Cast<LoggingFunctionConfig>().Select(f => f.ReadingsType.ReadingsTypeEnum + " " + f.DataInterval.TotalSeconds));
				// The number stored with a leading 0 is matched when given in +44 form, with the 0
				// dropped.
				Assert.Equal("Reservoir 2", new DatabaseHelper(objDataBase).FindSiteNameUsingPhoneNumber("+447700900123").SiteName);

				// the same record as an XML document (the remote database's form)
				XmlDocument objDocument = new XiLogConfig().CreateXmlDoc(Site());
				// The same checks on the XML form, built from a fresh Site() and loaded without
				// any database.
				AssertSite(XiLogConfig.Load(objDocument));
			}
		}

		/// <summary>
		/// Loading a saved site into properties of another logger type throws a plain Exception
		/// whose message names both types.
		/// </summary>
		[Fact]
		public void LoadingAnotherLoggerTypeIntoSetProperties_Fails()
		{
			DataBase objDataBase = new DataBase(m_objFolder.Folder);
			XiLogConfig.Save(Site(), objDataBase);
			XiLogProperties objOther = new XiLogProperties("XiLog 2i");
			Exception ex = Assert.Throws<Exception>(() => XiLogConfig.Load(objOther, objDataBase, objDataBase.FindSite("Reservoir 2")));
			Assert.Equal("The logger type XiLog 2i does not match the logger connected (XiLog 4).", ex.Message);
		}

		/// <summary>
		/// Two SMS reports are processed in turn. Each raises its report event, whose handler saves
		/// the data and sets the AutoResetEvent. The test waits up to five seconds for each report,
		/// so a handler may run off the test thread.
		/// </summary>
		[Fact]
		public void SMSReports_10And11Bit_BecomeReadings()
		{
			XiLogProperties objProps = Site();
			SMSLoggingData objData = new SMSLoggingData(objProps);
			XiLogLogger objLogger = new XiLogLogger(CommsType.GSM);
			AutoResetEvent objDone = new AutoResetEvent(false);
			objLogger._10BitReportMessageResponseReceived += (s, e) => { objData.Save(e); objDone.Set(); };
			objLogger._11BitReportMessageResponseReceived += (s, e) => { objData.Save(e); objDone.Set(); };
			// The sender is the site's phone number in +44 form.
			Assert.True(objLogger.ProcessSMSMessage("+447700900123", "!R101=05/03/24 14:00,Flow,LitresPerSec,123.5,M3,1.5,-9999.5,2.5", DateTime.Now));
			Assert.True(objDone.WaitOne(5000));
			Assert.True(objLogger.ProcessSMSMessage("+447700900123", "!R114=05/03/24 14:00,Pressure,Bar,0,M3,2.5,3.5,Bar,3.1,3.2", DateTime.Now));
			Assert.True(objDone.WaitOne(5000));

			ArrayList objFunctions = new ArrayList();
			// AddLoggingFunctions appends one function per series from the saved reports, in the
			// order the expected lines list them.
			objData.AddLoggingFunctions(objFunctions);
			// 10-bit: 15-minute readings from start + 15 min (a value at the sentinel's integer part is a gap), the day's
			// total at next midnight; 11-bit channel 4 (analogue 2): the day's min and max at its midnight, then readings
			string sFlow = LoggingFunctionEnum.Flow + " 1|", sPressure = LoggingFunctionEnum.Pressure + " 2|";
			Assert.Equal(new[]
			{
				sFlow + ReadingsTypeEnum.Pressure + "|" + DataUnitsEnum.LitresPerSec + "|2024-03-05 14:15|1.5 -9999.99 2.5",
				sFlow + ReadingsTypeEnum.Volume + "|" + DataUnitsEnum.M3 + "|2024-03-06 00:00|123.5",
				sPressure + ReadingsTypeEnum.Minimum + "|" + DataUnitsEnum.Bar + "|2024-03-05 00:00|2.5",
				sPressure + ReadingsTypeEnum.Maximum + "|" + DataUnitsEnum.Bar + "|2024-03-05 00:00|3.5",
				sPressure + ReadingsTypeEnum.Pressure + "|" + DataUnitsEnum.Bar + "|2024-03-05 14:15|3.1 3.2",
			}, objFunctions.Cast<LoggingFunction>().Select(Describe));
			// The fifth function holds the pressure readings of the 11-bit report, on analogue
			// channel 2.
			XilogLoggingFunction objLast = (XilogLoggingFunction)objFunctions[4];
			Assert.Equal(2, objLast.m_Channel);
			Assert.False(objLast.m_IsDigitalChannel);
			// Every function takes the site's name from the properties.
			Assert.All(objFunctions.Cast<LoggingFunction>(), f => Assert.Equal("Reservoir 2", f.SiteName));
		}

		/// <summary>
		/// Describes a function as one line: name, readings type, units, the start of its block at
		/// index 0 to the minute, and the readings. The invariant culture keeps the decimal point
		/// independent of the machine.
		/// </summary>
		private static string Describe(LoggingFunction a_objFunction)
		{
			LoggedDataBlock objBlock = (LoggedDataBlock)a_objFunction.GetDataBlocks()[0];
			return string.Join("|", a_objFunction.Name, a_objFunction.ReadingsType.ReadingsTypeEnum, a_objFunction.DataUnits.DataUnitsEnum,
				objBlock.DataStart.ToString("yyyy-MM-dd HH:mm"), string.Join(" ", objBlock.DataReadings.Cast<double>().Select(d => d.ToString(System.Globalization.CultureInfo.InvariantCulture))));
		}

		[Fact]
		public void AlarmSMS_WithoutAQuotedName_IsNamedByItsPhoneNumber()
		{
			// no quoted name: the phone number names the site (the examples' layout: XiLogUITests, through the SMS listener)
			Assert.Equal("07700900123", new AlarmData("07700900123", "!Alarm: low battery", null).SiteName);
		}

		/// <summary>
		/// The first event's text is the keyword part, written 'Alarm' or 'Alarm cleared' whatever
		/// the message's case, then the words after the time, then a trailing space.
		/// </summary>
		[Theory]
		[InlineData("!ALARM HIGH:\"Res\" 05/03/2024 9:00:00PM High Level", "Alarm: High Level ")]
		[InlineData("!Alarm cleared:\"Res\" 05/03/2024 9:00:00PM High Level", "Alarm cleared: High Level ")]
		public void AlarmSMS_IsLabelledByTheKeywordItStartsWith(string a_sMessage, string a_sText)
		{
			Assert.Equal(a_sText, ((SystemEventEntry)new AlarmData("07700900123", a_sMessage, null).Get().Events[0]).Text);
		}

		[Fact]
		public void PSSHostFile_IsImported()
		{
			// The file is named by a phone number, which the import turns into the site's
			// PhoneNumber.
			string sFile = Path.Combine(m_objFolder.Folder, "+447700900123.pss");
			File.WriteAllLines(sFile, new[]
			{
				"[General]", "LoggerType=XiLog 4", "SiteName=North/Res", "SiteNotes=tower", "CommissioningModeEnabled=1",
				"[Schedule]", "DailyMessageTransmissionEnabled=1", "DailyMessageTransmissionTime=07:30",
				"[Standby]", "StandbyModeOnTime=22:00", "StandbyModeOffTime=06:00", "StandbyModeDays=MTWTF__",
				"[Alarms]", "AlarmPhoneNumber1=07700900111", "AlarmStandbyModeDuration=30.9",
				"[Users]", "HostPhoneNumber1=07700900999",
				"[ChannelA1]", "LoggingEnabled=1", "ChannelDescription=Pressure", "UnitsDescription=bar", "DailyReportsEnabled=true",
				"DailyEventsHighThresholdEnabled=1", "DailyEventsHighThreshold=5.5", "SensorIndex=3", "SensorSpanValue=10",
				"[ChannelD2]", "SensorFCAL1Value=0.25",
			});
			// Import reads the file's sections into Properties.
			XiLogHostImporter objImporter = new XiLogHostImporter();
			Assert.True(objImporter.Import(sFile));
			XiLogProperties objProps = objImporter.Properties;

			// A '/' in the site name becomes a space, and the alarm standby of 30.9 is cut to 30.
			// HH:mm times come through as written.
			Assert.Equal(new object[] { "XiLog 4", "North Res", "tower", "+447700900123", "07700900999", "07700900111", 30, true, true, "07:30", "22:00", "MTWTF__" },
				new object[] { objProps.LoggerTypeName, objProps.Name, objProps.Notes, objProps.PhoneNumber, objProps.HostNumber1, objProps.AlarmNumber1,
					objProps.AlarmStandby, objProps.Commissioning, objProps.FlagMTT, objProps.TimeMTT.ToString("HH:mm"), objProps.Standby.Start.ToString("HH:mm"), objProps.Standby.Days.Mask });
			// ChannelA1 maps to the first analogue channel and ChannelD2 to the second digital
			// one. DailyReportsEnabled=true reads as false, while each '1' reads as true.
			// SensorIndex 3 picks the sensor that AnalogueSensors.LookUp(3) names.
			AnalogueChannelProperties objA1 = objProps.AnalogueChannels[0];
			// a boolean is true only when its value starts with '1'
			Assert.Equal(new object[] { true, false, LoggingFunctionEnum.Pressure, DataUnitsEnum.Bar, true, 5.5f, 10f, AnalogueSensors.Instance.LookUp(3).Name, 0.25f },
				new object[] { objA1.Enabled, objA1.DailyReports, objA1.LoggingFunction, objA1.Units.DataUnitsEnum, objA1.Events.DailyEvents.HighEnabled,
					objA1.Events.DailyEvents.HighThreshold, objA1.Span, objA1.SensorName, objProps.DigitalChannels[1].FCAL_A });
		}

		/// <summary>
		/// Any file without a LoggerType in [General], an empty file included, makes Import return
		/// false. A file that does not exist makes Import throw instead.
		/// </summary>
		[Theory]
		[InlineData("[Schedule]\nDailyMessageTransmissionEnabled=1")]
		[InlineData("[General]\nSiteName=x")]
		[InlineData("")]
		public void PSSHostFile_WithoutALoggerType_IsRefused(string a_sText)
		{
			string sFile = Path.Combine(m_objFolder.Folder, "site.pss");
			File.WriteAllText(sFile, a_sText);
			XiLogHostImporter objImporter = new XiLogHostImporter();
			Assert.False(objImporter.Import(sFile));
			Assert.Throws<Exception>(() => objImporter.Import(Path.Combine(m_objFolder.Folder, "missing.pss")));
		}
	}
}
