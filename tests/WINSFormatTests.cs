/*
 * Tests the WINS file import, export, timed export and options form through an AppMainForm, and
 * tests the WINSFile reader and writer directly. Each test gets a fresh temp folder, and
 * DALLEREX_CONFIG points at a settings file inside it, so no test sees another's settings or
 * database. Dispose restores the variable, then deletes the folder. Imports go through the form's
 * import entry tagged WINS. Results are read back from the form's tree, or from the database's
 * logging functions, whose first data block gives the start, interval and readings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using Valmebex.SLI;
using Valmebex.WINSFormat;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// xUnit creates a new instance for each test case, so the constructor and Dispose wrap every
	/// case in its own folder and settings.
	/// </summary>
	public class WINSFormatTests : IDisposable
	{
		/// <summary>
		/// The second argument creates the folder at once, because the settings path and every
		/// written input file point into it.
		/// </summary>
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexWINS", true);
		private readonly TempSettings m_objSettings;

		// A XiLog file of two channels: a flow with its total and a differential pressure with its minimum and maximum.
		private static readonly string[] XILOG_FILE = {
			"'text','Title: XiLog data'", "'text','Site: Riverside'", "'text','Flow total1: 1234 m3'",
			"'text','Minimum pressure2: -1.25 bar'", "'text','Maximum pressure2: 3.5 bar'",
			"'ch',1,'flow','l/s'", "'ch',2,'DifferentialPressure','bar'",
			"'time',05/01/2024,09:30,15.0,'minutes',3", "1.5 -0.5", "2.5   0.75", "3.5 -9999.99" };

		public WINSFormatTests()
		{
			// No text is given, so no settings file is written here; only the variable is pointed
			// at this path.
			m_objSettings = new TempSettings(Path.Combine(m_objFolder.Folder, "DalleRex.config"));
		}

		public void Dispose()
		{
			// Undone in reverse order: the variable first, then the folder with everything written
			// into it.
			m_objSettings.Dispose();
			m_objFolder.Dispose();
		}

		/// <summary>
		/// Writes the lines as a file in the test folder and returns its full path, ready for
		/// Import or ReadFile.
		/// </summary>
		private string WriteFile(string a_sName, params string[] a_sLines)
		{
			string sPath = Path.Combine(m_objFolder.Folder, a_sName);
			File.WriteAllLines(sPath, a_sLines);
			return sPath;
		}

		private static void Import(AppMainForm a_objForm, params string[] a_sFiles)
		{
			// Single fails the test unless exactly one import entry has the WINS tag; the plug-in
			// and its file info are then passed on together.
			KeyValuePair<IPlugBI, FileSelectInfo> objEntry = a_objForm.GetImportEntries().Single(e => e.Value.Tag == "WINS");
			a_objForm.ImportFiles(objEntry.Key, objEntry.Value, a_sFiles);
		}

		/// <summary>
		/// Finds the logging function by name in the form's database and returns the readings of
		/// its block at index 0 as doubles. That block's start and the function's interval come
		/// back through the out parameters.
		/// </summary>
		private static double[] Readings(AppMainForm a_objForm, string a_sName, out DateTime a_dtStart, out TimeSpan a_tsInterval)
		{
			LoggingFunction objFunction = a_objForm.DataBase.GetLoggedData(a_objForm.DataBase.FindObject(a_sName, ObjectType.LoggingFunction, null, false));
			LoggedDataBlock objBlock = (LoggedDataBlock)objFunction.GetDataBlocks()[0];
			a_dtStart = objBlock.DataStart;
			a_tsInterval = objFunction.DataInterval;
			return objBlock.DataReadings.Cast<double>().ToArray();
		}

		/// <summary>
		/// The site node must hold five series. Each channel comes first, followed by its
		/// summaries: the flow total from a text line, and the pressure maximum and minimum.
		/// </summary>
		[Fact]
		public void ImportPutsTheChannelsAndTheirDailySummariesUnderTheSite()
		{
			using (AppMainForm objForm = new AppMainForm(Path.Combine(m_objFolder.Folder, "data")))
			{
				Import(objForm, WriteFile("riverside.wins", XILOG_FILE));

				System.Windows.Forms.TreeNode objSite = objForm.Tree.Nodes[0].Nodes[0];
				Assert.Equal("Riverside", objSite.Text);
				Assert.Equal(new[] { "flow", "flow (DailyIntervalFlowTotal)", "DifferentialPressure", "DifferentialPressure (Maximum)", "DifferentialPressure (Minimum)" },
					objSite.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text).ToArray());
				DateTime dtStart;
				TimeSpan tsInterval;
				// The readings start one interval after the file's start; a -9999.99 is a missing reading.
				Assert.Equal(new[] { -0.5, 0.75, LoggingFunction.NO_VALUE }, Readings(objForm, "DifferentialPressure", out dtStart, out tsInterval));
				// The time line says 09:30 with a 15-minute interval, so the first pressure
				// reading is stamped 09:30 + 15 min = 09:45.
				Assert.Equal(new DateTime(2024, 1, 5, 9, 45, 0), dtStart);
				// XiLog summaries are daily values from midnight; the minus sign of the minimum is kept.
				Assert.Equal(new[] { -1.25 }, Readings(objForm, "DifferentialPressure (Minimum)", out dtStart, out tsInterval));
				// The total of 1234 m3 from the text line becomes a single daily reading.
				Assert.Equal(new[] { 1234.0 }, Readings(objForm, "flow (DailyIntervalFlowTotal)", out dtStart, out tsInterval));
				// Summaries start at midnight of the file's day, not at 09:30, and step one day.
				Assert.Equal(new DateTime(2024, 1, 5), dtStart);
				Assert.Equal(TimeSpan.FromDays(1), tsInterval);
			}
		}

		/// <summary>
		/// Each row names a format, the file name expected for the site, and one line that must
		/// appear in that file.
		/// </summary>
		[Theory]
		[InlineData("WINS", "Riverside - flow.prn", "'time',05/01/2024,09:30,15.0,'minutes',3")]
		[InlineData("InfoWorks", "Riverside - flow.prn", "'time',05/01/24,09:45,15.0,'min',3")]
		[InlineData("SCX6", "Riverside - flow - 20240105.prn", "'text','Site: 01234567'")]
		[InlineData("SLI", "12345050.124", "'text','Site No.: 12345'")]
		[InlineData("CustomWINS", "Riverside flow.prn", "'ch',1,'flow','l/s'")]
		public void ExportWritesTheSiteInTheFormat(string a_sFormatID, string a_sFile, string a_sLine)
		{
			// Export writes into this folder, so it is created first.
			string sOut = Path.Combine(m_objFolder.Folder, "out");
			Directory.CreateDirectory(sOut);
			using (AppMainForm objForm = new AppMainForm(Path.Combine(m_objFolder.Folder, "data")))
			{
				Import(objForm, WriteFile("riverside.wins", XILOG_FILE));
				PWObject objSite = objForm.DataBase.FindObject("Riverside", ObjectType.Site, null, false);
				// The phone number and the SLI configuration are set and saved before any export.
				// The SLI row's file names begin with this site ID, 12345.
				objSite.PhoneNumber = "+441234567";
				SLILoggerConfig objSLI = new SLILoggerConfig(objSite);
				objSLI.SiteID = "12345";
				objForm.DataBase.SetConfigData(objSLI, false);

				// Single fails unless exactly one loaded format has the row's ID.
				IPlugInFileFormat objFormat = objForm.FileFormats.Single(f => f.FormatID == a_sFormatID);
				int nCount = objForm.Export(objFormat, objSite, sOut);
				Assert.True(nCount > 0);
				// The count returned equals the number of files in the folder, so every written
				// file is counted and nothing else lands there.
				Assert.Equal(Directory.GetFiles(sOut).Length, nCount);
				string[] sLines = File.ReadAllLines(Path.Combine(sOut, a_sFile));
				Assert.Contains(a_sLine, sLines);
				if (a_sFormatID == "SLI")
				{
					// the site's second series, starting the same day, has a file of its own
					Assert.Contains("-0.50", File.ReadAllLines(Path.Combine(sOut, "12345050_2.124")));
				}
				// exported again, an existing file is neither written nor counted; Custom WINS replaces it
				Assert.Equal(a_sFormatID == "CustomWINS" ? nCount : 0, objForm.Export(objFormat, objSite, sOut));
				// Summary series are not exported, and no temporary file is left.
				Assert.DoesNotContain(Directory.GetFiles(sOut), f => f.Contains("Daily") || f.EndsWith(".tmp"));
				// Round trip for the plain WINS row only: the exported flow file is imported into
				// a second form with its own data folder.
				if (a_sFormatID == "WINS")
				{
					// A WINS export imported again gives the same times and values.
					using (AppMainForm objOther = new AppMainForm(Path.Combine(m_objFolder.Folder, "other")))
					{
						Import(objOther, Path.Combine(sOut, a_sFile));
						DateTime dtStart;
						TimeSpan tsInterval;
						Assert.Equal(new[] { 1.5, 2.5, 3.5 }, Readings(objOther, "flow", out dtStart, out tsInterval));
						// The WINS row expects the export to write 09:30, one interval before the
						// first reading. Reading it back adds the interval again, giving the
						// original 09:45.
						Assert.Equal(new DateTime(2024, 1, 5, 9, 45, 0), dtStart);
					}
				}
			}
		}

		/// <summary>
		/// The trigger is 06:30. The check at 06:00 is before it and exports nothing. At 06:31 it
		/// is past, and the site's two non-summary series are written. At 07:00 on the same day
		/// nothing is exported again, so the run happens once.
		/// </summary>
		[Fact]
		public void TimedCustomWINSExportRunsOnceAtItsTime()
		{
			string sOut = Path.Combine(m_objFolder.Folder, "timed");
			Directory.CreateDirectory(sOut);
			using (AppMainForm objForm = new AppMainForm(Path.Combine(m_objFolder.Folder, "data")))
			{
				Import(objForm, WriteFile("riverside.wins", XILOG_FILE));
				CustomWINSFileExport objCustom = (CustomWINSFileExport)objForm.FileFormats.Single(f => f.FormatID == "CustomWINS");
				objCustom.CustomWINSSettings.ExportAtTime = true;
				objCustom.CustomWINSSettings.ExportTriggerTime = "06:30:00";
				((IPlugInFileFormat)objCustom).OutputPath = sOut;

				Assert.Equal(0, objForm.RunTimedExports(new DateTime(2024, 1, 6, 6, 0, 0)));
				Assert.Equal(2, objForm.RunTimedExports(new DateTime(2024, 1, 6, 6, 31, 0)));
				Assert.Equal(0, objForm.RunTimedExports(new DateTime(2024, 1, 6, 7, 0, 0)));
				// Only the 06:31 run wrote files, so two in total.
				Assert.Equal(2, Directory.GetFiles(sOut).Length);
			}
		}

		/// <summary>
		/// The same settings object is passed to the options form twice. The first opening sets a
		/// time with seconds and milliseconds and closes with btnClose. The second opening must
		/// show that exact time again.
		/// </summary>
		[Fact]
		public void CustomWINSOptionsShowTheSavedTimeAgain()
		{
			CustomWINSFileExport objCustom = new CustomWINSFileExport();
			CustomWINSSettings objSettings = objCustom.CustomWINSSettings;
			for (int nOpening = 0; nOpening < 2; nOpening++)
			{
				using (AdvancedSetupForm objOptions = new AdvancedSetupForm(objCustom, ref objSettings, false))
				{
					objOptions.Show();
					System.Windows.Forms.DateTimePicker objTime = (System.Windows.Forms.DateTimePicker)objOptions.Controls.Find("timepicker", true)[0];
					if (nOpening == 0)
					{
						objTime.Value = DateTime.Today.Add(new TimeSpan(0, 6, 30, 15, 250));
					}
					Assert.Equal(new TimeSpan(0, 6, 30, 15, 250), objTime.Value.TimeOfDay);
					((System.Windows.Forms.Button)objOptions.Controls.Find("btnClose", true)[0]).PerformClick();
				}
			}
			// The saved trigger time is TimeSpan text with seven fraction digits, so 250 ms
			// appears as .2500000.
			Assert.Equal("06:30:15.2500000", objSettings.ExportTriggerTime);
		}

		/// <summary>
		/// Each row gives the time line's date, start time, interval count and unit, and reading
		/// count. Twelve-hour times are read: 9:30PM is 21:30 and 12:05AM is 00:05. Unit words
		/// differ in case and form. 500 msec gives 0.5 seconds.
		/// </summary>
		[Theory]
		[InlineData("05/01/24,9:30PM,1,'hour',2", "2024-01-05 21:30:00", 3600)]
		[InlineData("5/1/2024,12:05AM,1,'Days',2", "2024-01-05 00:05:00", 86400)]
		[InlineData("05/01/2024,09:30:15,30,'sec',2", "2024-01-05 09:30:15", 30)]
		[InlineData("05/01/2024,09:30,500,'msec',2", "2024-01-05 09:30:00", 0.5)]
		public void TimeLineGivesStartAndInterval(string a_sTime, string a_sStart, double a_dSeconds)
		{
			// A null encoding is passed. The TEXT and CH tags are upper case in double quotes, so
			// tags are matched whatever their case and quote mark.
			WINSFile objFile = new WINSFile(null);
			Assert.True(objFile.ReadFile(WriteFile("t.prn", "\"TEXT\",\"Site name: X\"", "\"CH\",1,'pressure','m'", "'time'," + a_sTime, "1", "-2")));
			Assert.Equal("X", objFile.SiteName);
			// ReadingsStart is the time line's own time, without the one-interval shift seen in
			// the imported block's DataStart.
			Assert.Equal(DateTime.Parse(a_sStart, System.Globalization.CultureInfo.InvariantCulture), objFile.ReadingsStart);
			Assert.Equal(a_dSeconds, objFile.DataInterval.TotalSeconds);
			// Readings are kept as boxed doubles in an ArrayList, one per data line, with the
			// minus sign of -2 kept.
			Assert.Equal(new ArrayList { 1.0, -2.0 }, ((ChannelData)objFile.Channels[0]).DataReadings);
		}

		/// <summary>
		/// Each row is a file's lines joined with '|', plus part of the expected message. A file
		/// with no site text line lacks information. A count of 3 with two data lines is a
		/// mismatch. Two values on a line of a one-channel file is an invalid reading count. An
		/// unknown unit, or a day that does not exist in its month, is an invalid start. A
		/// non-numeric channel number fails the channel.
		/// </summary>
		[Theory]
		[InlineData("'ch',1,'flow','l/s'|'time',05/01/2024,09:30,15,'minutes',2|1|2", "Insufficient information")]
		[InlineData("'text','Site: S'|'ch',1,'flow','l/s'|'time',05/01/2024,09:30,15,'minutes',3|1|2", "Reading count mismatch")]
		[InlineData("'text','Site: S'|'ch',1,'flow','l/s'|'time',05/01/2024,09:30,15,'minutes',2|1 2|3", "Invalid number of readings")]
		[InlineData("'text','Site: S'|'ch',1,'flow','l/s'|'time',05/01/2024,09:30,15,'weeks',2|1|2", "Invalid data start")]
		[InlineData("'text','Site: S'|'ch',x,'flow','l/s'|'time',05/01/2024,09:30,15,'minutes',2|1|2", "Insufficient information in channel")]
		[InlineData("'text','Site: S'|'ch',1,'flow','l/s'|'time',31/02/2024,09:30,15,'minutes',2|1|2", "Invalid data start")]
		public void MalformedFilesAreRejectedWithTheReason(string a_sLines, string a_sReason)
		{
			// For these files ReadFile throws ImportWINSException rather than returning false.
			ImportWINSException objE = Assert.Throws<ImportWINSException>(() => new WINSFile(null).ReadFile(WriteFile("bad.prn", a_sLines.Split('|'))));
			Assert.Contains(a_sReason, objE.Message);
		}

		[Fact]
		public void WriterHeaderLinesReadBackAndAnExistingFileIsKept()
		{
			WINSFile objFile = new WINSFile(null);
			objFile.ReadFile(WriteFile("in.prn", "'text','Site: S'", "'text','Minimum pressure: -1.25 bar'", "'ch',1,'DifferentialPressure','bar'", "'time',05/01/2024,09:30,15,'minutes',1", "0.5"));
			// The minimum comes from the text line, not from the single 0.5 reading.
			Assert.Equal(-1.25, ((ChannelData)objFile.Channels[0]).Min);
			objFile.ChannelType = "DifferentialPressure";
			// The flags choose which header lines the writer emits: site, minimum pressure,
			// channel description and time line.
			objFile.Flags = WINSFileDataFlags.Site | WINSFileDataFlags.MinimumPressure | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;
			string sOut = Path.Combine(m_objFolder.Folder, "out.prn");
			System.Globalization.CultureInfo objCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// The write runs under a fixed culture, so the time line does not depend on the
			// machine running the test.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
			try
			{
				Assert.True(objFile.WriteFile(sOut));
			}
			finally
			{
				// Restored in finally, so a failed write cannot leave the thread's culture changed
				// for later tests.
				System.Threading.Thread.CurrentThread.CurrentCulture = objCulture;
			}

			WINSFile objBack = new WINSFile(null);
			Assert.True(objBack.ReadFile(sOut));
			Assert.Equal(-1.25, ((ChannelData)objBack.Channels[0]).Min);
			Assert.Equal(DataUnitsEnum.Bar, ((ChannelData)objBack.Channels[0]).MinUnits.DataUnitsEnum);

			// Over an existing file, WriteFile returns false and leaves its contents as they were.
			File.WriteAllText(sOut, "kept");
			Assert.False(objFile.WriteFile(sOut));
			Assert.Equal("kept", File.ReadAllText(sOut));
		}

		[Fact]
		public void ReaderReadsAFileWithoutAByteOrderMarkInTheEncodingItIsGiven()
		{
			// Code page 1252 is used for both writing and reading. Because no byte order mark is
			// written, the reader only gets é right through the encoding passed to it.
			System.Text.Encoding objAnsi = System.Text.Encoding.GetEncoding(1252);
			string sFile = Path.Combine(m_objFolder.Folder, "ansi.prn");
			File.WriteAllLines(sFile, new[] { "'text','Site: Café'", "'ch',1,'flow','l/s'", "'time',05/01/2024,09:30,15,'minutes',1", "0.5" }, objAnsi);
			WINSFile objFile = new WINSFile(objAnsi);
			Assert.True(objFile.ReadFile(sFile));
			Assert.Equal("Café", objFile.SiteName);
			// TextEncoding reports the encoding given to the constructor.
			Assert.Equal(objAnsi, objFile.TextEncoding);
		}

		/// <summary>
		/// An accumulator logged in pulses per minute at a 15-minute interval. FromLoggingFunction
		/// divides each interval's count by the interval's minutes and reports litres per minute.
		/// </summary>
		[Fact]
		public void AccumulatorPulsesPerMinuteGoOutAsLitresPerMinute()
		{
			LoggingFunction objFunction = new LoggingFunction("Meter", "Riverside", LoggingFunctionEnum.Flow, ReadingsTypeEnum.Accumulator, DataUnitsEnum.PulsesPerMinute, TimeSpan.FromMinutes(15));
			objFunction.AddLoggedDataBlock(new DateTime(2024, 1, 5, 9, 45, 0), new[] { 300.0, 600.0 }, DataUnitsEnum.PulsesPerMinute);
			WINSFile objFile = new WINSFile(null);
			Assert.True(objFile.FromLoggingFunction(objFunction));
			ChannelData objChannel = (ChannelData)objFile.Channels[0];
			// 300 pulses in 15 minutes are 20 a minute
			Assert.Equal(DataUnitsEnum.LitresPerMinute, objChannel.Units);
			// 600 / 15 = 40, the same division as the first reading.
			Assert.Equal(new[] { 20.0, 40.0 }, objChannel.DataReadings.Cast<double>().ToArray());
		}
	}
}
