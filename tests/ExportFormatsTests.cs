/*
 * Runs three export formats through the main form against a database with two sites, Reservoir and
 * Pump Station. Each site has a 15-minute flow and pressure series, and one flow reading is
 * missing. Format finds a loaded plug-in by its FormatID, Settings builds the XML element that a
 * plug-in reads its options from, and SetLasDataBase gives the "Geremi" format the list of sites
 * it may export. Tests either export a whole site or call ExportObject with new readings, then
 * read the files back from the out folder. LASFile.DataBaseFilePath is static, so Dispose clears
 * it to keep it from carrying into later tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.LASExport;
using DalleRex.PlugIn;
using TelbeNo;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// The export formats 003 (GALNOZO CSV), 013 (LAS) and 017 (Schneider Citect CSV) as the program joins them.
	/// </summary>
	public class ExportFormatsTests : IDisposable
	{
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexExport");
		private readonly string m_sData;
		private readonly string m_sOut;
		private readonly AppMainForm m_objForm;

		/// <summary>
		/// Site Reservoir: Flow (l/s, readings type Flow) and Pressure (bar, Pressure); site Pump Station: the same
		/// kinds with readings types StateMeasureLogging and StateActualMeasureLogging. Eight 15-minute readings
		/// from 1 June 2024 00:00; the sixth flow reading (01:15) is missing.
		/// </summary>
		public ExportFormatsTests()
		{
			// The database lives in "data" and exports go to "out", so the out folder holds only
			// exported files.
			m_sData = Path.Combine(m_objFolder.Folder, "data");
			m_sOut = Path.Combine(m_objFolder.Folder, "out");
			Directory.CreateDirectory(m_sOut);
			DataBase objDataBase = new DataBase(m_sData);
			AddFunction(objDataBase, "Reservoir", ReadingsTypeEnum.Flow, ReadingsTypeEnum.Pressure);
			AddFunction(objDataBase, "Pump Station", ReadingsTypeEnum.StateMeasureLogging, ReadingsTypeEnum.StateActualMeasureLogging);
			// The form is created after both sites are written, so it loads them from the data
			// folder.
			m_objForm = new AppMainForm(m_sData);
		}

		public void Dispose()
		{
			m_objForm.Dispose();
			// The static path is cleared before the folder is deleted, so later tests do not
			// inherit it.
			LASFile.DataBaseFilePath = "";
			m_objFolder.Dispose();
		}

		private static void AddFunction(DataBase a_objDataBase, string a_sSite, ReadingsTypeEnum a_eFlow, ReadingsTypeEnum a_ePressure)
		{
			LoggingFunction objFlow = new LoggingFunction("Flow", a_sSite, LoggingFunctionEnum.Flow, a_eFlow, DataUnitsEnum.LitresPerSec, TimeSpan.FromMinutes(15));
			// The sixth reading, at 01:15, is NO_VALUE, so a format that skips missing readings
			// writes seven flow rows.
			objFlow.AddLoggedDataBlock(new DateTime(2024, 6, 1), new double[] { 1, 1.5, 2, 2.5, 3, LoggingFunction.NO_VALUE, 4, 4.5 }, DataUnitsEnum.LitresPerSec);
			a_objDataBase.AddLoggingFunction(objFlow, true);
			LoggingFunction objPressure = new LoggingFunction("Pressure", a_sSite, LoggingFunctionEnum.Pressure, a_ePressure, DataUnitsEnum.Bar, TimeSpan.FromMinutes(15));
			objPressure.AddLoggedDataBlock(new DateTime(2024, 6, 1), new double[] { 2.5, 2.51, 2.52, 2.53, 2.54, 2.55, 2.56, 2.57 }, DataUnitsEnum.Bar);
			a_objDataBase.AddLoggingFunction(objPressure, true);
		}

		private IPlugInFileFormat Format(string a_sFormatID)
		{
			// Single throws unless exactly one loaded format has this ID.
			return m_objForm.FileFormats.Single(f => f.FormatID == a_sFormatID);
		}

		private PWObject Site(string a_sName)
		{
			return m_objForm.DataBase.FindObject(a_sName, ObjectType.Site, null, false);
		}

		private static XmlElement Settings(params string[] a_sAttributes)
		{
			// The arguments come as name, value pairs, so their count must be even.
			XmlElement objElement = new XmlDocument().CreateElement("Format");
			for (int i = 0; i < a_sAttributes.Length; i += 2)
			{
				objElement.SetAttribute(a_sAttributes[i], a_sAttributes[i + 1]);
			}
			return objElement;
		}

		/// <summary>The lines of the GALNOZO file whose header names the function.</summary>
		private string[] GalnozoLines(string a_sFunction)
		{
			// Single throws unless exactly one CSV starts with that header.
			return Directory.GetFiles(m_sOut, "*.csv").Select(File.ReadAllLines).Single(l => l[0].StartsWith("Datatime," + a_sFunction));
		}

		/// <summary>Points the LAS format at a database file holding the text, and asks it whether it exports.</summary>
		private bool SetLasDataBase(IPlugInFileFormat a_objLas, string a_sMeters)
		{
			// The path ends with a separator because the file name is joined by plain
			// concatenation, and the same string is passed as DataBasePath.
			string sDataBase = Path.Combine(m_objFolder.Folder, "las") + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(sDataBase);
			File.WriteAllText(sDataBase + "meters.db", a_sMeters);
			a_objLas.GetSettings(Settings("DataBasePath", sDataBase));
			return a_objLas.ExportSupport;
		}

		[Fact]
		public void GalnozoExportWritesEachFunctionInTheChosenUnits()
		{
			IPlugInFileFormat objFormat = Format("cwcdatatimeformat");
			objFormat.GetSettings(Settings("DaysCount", "7", "FlowUnit", "m3/h", "PressureUnit", "psig", "TimestampFilename", "True"));

			// The export writes two files, one for flow and one for pressure.
			Assert.Equal(2, m_objForm.Export(objFormat, Site("Reservoir"), m_sOut));

			Assert.All(Directory.GetFiles(m_sOut), f => Assert.Matches(@"^\d{14}\.Reservoir\.csv$", Path.GetFileName(f)));
			// Flow goes from l/s to m3/h by a factor of 3.6, so 1 becomes 3.6 and 4.5 becomes
			// 16.2; there is no row for the missing 01:15 reading.
			Assert.Equal(new[] { "Datatime,Flow 15 minutes Flow", "01/06/2024 00:00,3.6", "01/06/2024 00:15,5.4", "01/06/2024 00:30,7.2",
				"01/06/2024 00:45,9.0", "01/06/2024 01:00,10.8", "01/06/2024 01:30,14.4", "01/06/2024 01:45,16.2" }, GalnozoLines("Flow"));
			// 2.5 bar converted to psig gives 36.259.
			Assert.Equal("01/06/2024 00:00,36.259", GalnozoLines("Pressure")[1]);
		}

		[Fact]
		public void LasExportAppendsTheReadingsOfAPermittedSite()
		{
			IPlugInFileFormat objFormat = Format("Geremi");
			// The meters file lists Reservoir, so the format may export it.
			Assert.True(SetLasDataBase(objFormat, "Reservoir\n"));

			Assert.Equal(2, m_objForm.Export(objFormat, Site("Reservoir"), m_sOut));
			// The second export appends rather than overwrites, so the flow file then holds its 7
			// rows twice, 14 lines in all.
			m_objForm.Export(objFormat, Site("Reservoir"), m_sOut);

			string[] sFlow = File.ReadAllLines(Path.Combine(m_sOut, "GP2FLOW.TXT"));
			Assert.Equal(14, sFlow.Length);
			// Rows 4 and 5 are 01:00 and 01:30, because the missing 01:15 reading writes no row.
			Assert.Equal(new[] { "Reservoir,01/06/2024 00:00:00,00:00:00,1", "Reservoir,01/06/2024 00:00:00,01:00:00,3",
				"Reservoir,01/06/2024 00:00:00,01:30:00,4" }, new[] { sFlow[0], sFlow[4], sFlow[5] });
			Assert.Equal("Reservoir,01/06/2024 00:00:00", File.ReadAllLines(Path.Combine(m_sOut, "GP2FLINS.TXT"))[0]);
			// Index 7 is the eighth pressure reading, at 01:45.
			Assert.Equal("Reservoir,01/06/2024 00:00:00,01:45:00,2.57", File.ReadAllLines(Path.Combine(m_sOut, "GP2PRESS.TXT"))[7]);
		}

		[Fact]
		public void SchneiderCitectExportWritesTheSiteReadingsInTimeOrder()
		{
			IPlugInFileFormat objFormat = Format("vtnfileformat");

			// The whole site goes into one file.
			Assert.Equal(1, m_objForm.Export(objFormat, Site("Pump Station"), m_sOut));

			string sFile = Directory.GetFiles(m_sOut).Single();
			Assert.Matches(@"^Pump Station \d{8} \d{6}\.csv$", Path.GetFileName(sFile));
			string[] sLines = File.ReadAllLines(sFile);
			// The file holds two header lines, then 15 readings: eight pressure and seven flow.
			Assert.Equal(17, sLines.Length);
			Assert.Equal(new[] { "[Data]", "\"Tagname(Pump Station)\",TimeStamp, Value", "\"Pump Station-flow\",06/01/2024 00:00, 1",
				"\"Pump Station-pressure\",06/01/2024 00:00, 2.5" }, sLines.Take(4).ToArray());
			// At each time, flow comes before pressure, so from index 2 every 15 minutes takes two
			// lines. At 01:15 the missing flow reading leaves the pressure line at index 12.
			Assert.Equal("\"Pump Station-pressure\",06/01/2024 01:15, 2.55", sLines[12]);
		}

		[Theory]
		[InlineData("cwcdatatimeformat", "Reservoir", "01/06/2024 02:00,20.0", true)]
		[InlineData("Geremi", "Reservoir", "Reservoir,01/06/2024 00:00:00,02:00:00,20", false)]
		[InlineData("vtnfileformat", "Pump Station", "\"Pump Station-flow\",06/01/2024 02:00, 20", false)]
		public void AutoExportWritesTheNewReadings(string a_sFormatID, string a_sSite, string a_sNewLine, bool a_bWithExisting)
		{
			IPlugInFileFormat objFormat = Format(a_sFormatID);
			// Only the LAS format needs its meters file before it will export.
			if (a_sFormatID == "Geremi")
			{
				SetLasDataBase(objFormat, "Reservoir");
			}
			objFormat.OutputPath = m_sOut + Path.DirectorySeparatorChar;
			// Children[0] is the Flow function, which was added before Pressure.
			LoggingFunction objExisting = m_objForm.DataBase.GetLoggedData(Site(a_sSite).Children[0]);
			LoggingFunction objNew = objExisting.Clone();
			// The clone loses all its readings and then gets only the two new ones, starting at
			// 02:00.
			objNew.ClearDataBlocks();
			objNew.AddLoggedDataBlock(new DateTime(2024, 6, 1, 2, 0, 0), new double[] { 20, 21 }, DataUnitsEnum.LitresPerSec);

			objFormat.ExportObject(objExisting, objNew, null);

			string sText = string.Join("\n", Directory.GetFiles(m_sOut).Select(File.ReadAllText));
			Assert.Contains(a_sNewLine, sText);
			// Only cwcdatatimeformat also writes the existing readings, which is what the 00:15
			// row shows.
			Assert.Equal(a_bWithExisting, sText.Contains("00:15"));
		}

		/// <summary>
		/// With 0 days only the last reading, 4.5 l/s at 01:45, is exported, which is 270 l/min.
		/// One l/s is about 15.85 US gallons per minute.
		/// </summary>
		[Theory]
		[InlineData("l/s", "7", "01/06/2024 00:00,1.0", 7)]
		[InlineData("l/min", "0", "01/06/2024 01:45,270.0", 1)]
		[InlineData("USgal/min", "7", "01/06/2024 00:00,15.85", 7)]
		public void GalnozoConvertsToTheFlowUnitAndExportsTheLastDays(string a_sFlowUnit, string a_sDays, string a_sFirstRow, int a_nRows)
		{
			IPlugInFileFormat objFormat = Format("cwcdatatimeformat");
			objFormat.GetSettings(Settings("DaysCount", a_sDays, "FlowUnit", a_sFlowUnit, "PressureUnit", "Bar", "TimestampFilename", "False"));

			m_objForm.Export(objFormat, Site("Reservoir"), m_sOut);

			string[] sLines = GalnozoLines("Flow");
			Assert.Equal(a_sFirstRow, sLines[1]);
			// The file has one header line plus the data rows.
			Assert.Equal(a_nRows + 1, sLines.Length);
			// With TimestampFilename set to False, the file name starts with the site name and an
			// underscore.
			Assert.All(Directory.GetFiles(m_sOut), f => Assert.StartsWith("Reservoir_", Path.GetFileName(f)));
		}

		/// <summary>
		/// Sites are matched against the lines of the meters file, CRLF endings are accepted, and
		/// matching is case-sensitive, so "reservoir" does not permit Reservoir.
		/// </summary>
		[Theory]
		[InlineData("Pump Station\r\nReservoir\r\n", 2)]
		[InlineData("Pump Station\n", 0)]
		[InlineData("reservoir\n", 0)]
		public void LasExportsOnlySitesInItsDataBaseFile(string a_sMeters, int a_nExported)
		{
			IPlugInFileFormat objFormat = Format("Geremi");
			Assert.True(SetLasDataBase(objFormat, a_sMeters));

			Assert.Equal(a_nExported, m_objForm.Export(objFormat, Site("Reservoir"), m_sOut));
			// The pressure file exists only when something was exported.
			Assert.Equal(a_nExported > 0, File.Exists(Path.Combine(m_sOut, "GP2PRESS.TXT")));

			// Settings without a DataBasePath leave the format unable to export.
			objFormat.GetSettings(Settings());
			Assert.False(objFormat.ExportSupport);
		}

		[Fact]
		public void FormatSettingsAreKeptAcrossARestart()
		{
			// For this test only, settings go to a config file in the temporary folder.
			using (new TempSettings(Path.Combine(m_objFolder.Folder, "DalleRex.config")))
			{
				Format("cwcdatatimeformat").GetSettings(Settings("DaysCount", "3", "FlowUnit", "m3/h", "PressureUnit", "psig", "TimestampFilename", "False"));
				SetLasDataBase(Format("Geremi"), "Reservoir");
				m_objForm.SaveFileFormatSettings(Format("cwcdatatimeformat"));
				m_objForm.SaveFileFormatSettings(Format("Geremi"));
				// The path is cleared so that the restarted form has to restore it from the saved
				// settings.
				LASFile.DataBaseFilePath = "";

				using (AppMainForm objRestarted = new AppMainForm(m_sData))
				{
					XmlElement objSaved = Settings();
					// SaveSettings writes the restored options back as attributes, in the order
					// they were first given.
					objRestarted.FileFormats.Single(f => f.FormatID == "cwcdatatimeformat").SaveSettings(objSaved);
					Assert.Equal("3 m3/h psig False", string.Join(" ", objSaved.Attributes.Cast<XmlAttribute>().Select(a => a.Value)));
					Assert.Equal(Path.Combine(m_objFolder.Folder, "las") + Path.DirectorySeparatorChar, LASFile.DataBaseFilePath);
				}
			}
		}

		[Fact]
		public void GalnozoOptionsFormShowsTheSettingsAndWritesTheChoicesOnOk()
		{
			GALNOZOFormatPluginSettings objSettings = new GALNOZOFormatPluginSettings();
			using (GALNOZOOptionsForm objOptions = new GALNOZOOptionsForm(objSettings))
			{
				objOptions.Show();
				ComboBox objFlowUnits = (ComboBox)objOptions.Controls.Find("comboBox_FlowUnits", true)[0];
				// A new settings object starts with l/s as its flow unit.
				Assert.Equal("l/s", objFlowUnits.SelectedItem.ToString());
				// Index 5 of the unit list is m3/h, as the check after OK confirms.
				objFlowUnits.SelectedIndex = 5;
				((NumericUpDown)objOptions.Controls.Find("numeric_DaysCount", true)[0]).Value = 2;
				((Button)objOptions.Controls.Find("button_OK", true)[0]).PerformClick();
			}
			Assert.Equal(DataUnitsEnum.m3perhr, (DataUnitsEnum)objSettings.FlowUnit);
			Assert.Equal(2, objSettings.DayCount);
			Assert.Equal(DataUnitsEnum.Bar, (DataUnitsEnum)objSettings.PressureUnit);
		}
	}
}
