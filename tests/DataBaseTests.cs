/*
 * Tests DataBase persistence in a temporary folder: objects, logged readings and a custom config
 * section written through one DataBase are read back through a second DataBase opened on the same
 * folder. It also checks how readings added for one logging function merge into blocks or replace
 * the stored ones, and which object names are accepted. xUnit builds a fresh instance for each
 * test, so each test gets its own TempFolder from the field initialiser, and Dispose is called on
 * that folder after the test.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Xunit;

namespace DalleRex.Tests
{
	public class DataBaseTests : IDisposable
	{
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexDb");

		public void Dispose()
		{
			m_objFolder.Dispose();
		}

		/// <summary>
		/// A minimal LoggerConfig with its own section name and one attribute, so a test can see a
		/// custom section survive a save and a reload; the "missing" fallback on load tells a lost
		/// attribute apart from an empty one.
		/// </summary>
		private class NotesConfig : LoggerConfig
		{
			public string Text = "";
			public NotesConfig() { }
			public NotesConfig(string a_sSiteName) : base(a_sSiteName) { }
			public override string GetCustomSectionName() { return "NotesSection"; }
			protected override void SaveXMLLoggerConfigSection(XmlElement a_objElement) { a_objElement.SetAttribute("Text", Text); }
			protected override void LoadXMLLoggerConfigSection(XmlElement a_objElement) { Text = GetXMLAttributeString(a_objElement, "Text", "missing"); }
		}

		/// <summary>
		/// Builds a 15-minute average flow series named for Site A, one reading per value; e.g. a
		/// start at 00:00 with three values gives readings at 00:00, 00:15 and 00:30, as the checks
		/// below expect.
		/// </summary>
		private static LoggingFunction Flow(DateTime a_dtStart, params double[] a_dValues)
		{
			LoggingFunction objFlow = new LoggingFunction("Flow", "Site A", LoggingFunctionEnum.Flow, ReadingsTypeEnum.Average, DataUnitsEnum.LitresPerSec, TimeSpan.FromMinutes(15));
			objFlow.AddLoggedDataBlock(a_dtStart, a_dValues, DataUnitsEnum.LitresPerSec);
			return objFlow;
		}

		[Fact]
		public void ObjectsDataAndConfigComeBackFromTheFolder()
		{
			DataBase objDataBase = new DataBase(m_objFolder.Folder);
			// The folder North is created first and passed as the parent, which is why the site's
			// FullName reads back as North\Site A.
			PWObject objSite = objDataBase.AddPWObject("Site A", ObjectType.Site, objDataBase.AddPWObject("North", ObjectType.Folder, null));
			objSite.PhoneNumber = "07700 900123";
			objSite.LoggerFamily = "xilog";
			objDataBase.SavePWObject(objSite);
			// The third reading is the NO_VALUE marker, which must come back from the reopened
			// store as a no-value reading rather than being dropped.
			objDataBase.AddLoggingFunction(Flow(new DateTime(2026, 12, 1), 1, 2, LoggingFunction.NO_VALUE), false);
			NotesConfig objConfig = new NotesConfig("Site A");
			objConfig.Text = "pipe 150 mm";
			objConfig.SerialNumber = "X123";
			objDataBase.SetConfigData(objConfig);

			// A second DataBase on the same folder has none of the first one's objects in memory,
			// so the checks below depend on what was saved to the folder.
			DataBase objReopened = new DataBase(m_objFolder.Folder);
			PWObject objFound = objReopened.FindObject("Site A", ObjectType.Site, null, false);
			Assert.Equal("North\\Site A", objFound.FullName);
			Assert.Equal("xilog", objFound.LoggerFamily);
			// The number stored as 07700 900123 is looked up in its +44 form, and the very same
			// PWObject must be returned, not an equal copy.
			Assert.Same(objFound, objReopened.Manager.LookUpPhoneNumberSites("+44 7700 900123")[0]);
			LoggingFunction objFlow = objReopened.GetLoggedData(objFound.Children[0]);
			double dValue;
			DateTime dtTime;
			Assert.True(objFlow.GetFirstReading(out dValue, out dtTime, DateTime.MinValue));
			Assert.Equal(1, dValue);
			Assert.True(objFlow.GetNextReading(out dValue, out dtTime));
			Assert.Equal(new DateTime(2026, 12, 1, 0, 15, 0), dtTime);
			Assert.True(objFlow.GetNextReading(out dValue, out dtTime));
			Assert.True(LoggingFunction.IsNoValueReading(dValue));
			// Three readings were stored, so a fourth GetNextReading reports none.
			Assert.False(objFlow.GetNextReading(out dValue, out dtTime));
			NotesConfig objRead = (NotesConfig)objReopened.GetConfigData(objFound.Children[0], typeof(NotesConfig));
			Assert.Equal("pipe 150 mm", objRead.Text);
			Assert.Equal("X123", objRead.SerialNumber);
			// A site that never had config saved gives null, not a default NotesConfig.
			Assert.Null(objReopened.GetConfigData(objReopened.AddPWObject("Site C", ObjectType.Site, null), typeof(NotesConfig)));
		}

		[Fact]
		public void NewReadingsMergeIntoStoredOnesAndGapsSplitBlocks()
		{
			DataBase objDataBase = new DataBase(m_objFolder.Folder);
			// 1, 2 from 00:00 and 5, 6 from 00:15 overlap at 00:15: the later 5 replaces the
			// stored 2, giving 1, 5, 6 at 00:00, 00:15 and 00:30; the lone reading at 02:00 leaves
			// a gap after 00:30 and so starts a second block.
			objDataBase.AddLoggingFunction(Flow(new DateTime(2026, 12, 1, 0, 0, 0), 1, 2), false);
			objDataBase.AddLoggingFunction(Flow(new DateTime(2026, 12, 1, 0, 15, 0), 5, 6), false);
			objDataBase.AddLoggingFunction(Flow(new DateTime(2026, 12, 1, 2, 0, 0), 9), false);

			PWObject objNode = objDataBase.FindObject("Flow", ObjectType.LoggingFunction, null, false);
			ArrayList objBlocks = objDataBase.GetLoggedData(objNode).GetDataBlocks();
			Assert.Equal(2, objBlocks.Count);
			Assert.Equal(new object[] { 1.0, 5.0, 6.0 }, ((LoggedDataBlock)objBlocks[0]).DataReadings.ToArray());
			Assert.Equal(new DateTime(2026, 12, 1, 2, 0, 0), ((LoggedDataBlock)objBlocks[1]).DataStart);

			// With true the stored blocks are not kept: otherwise the 2 December reading would
			// make a third block, yet only one is expected.
			objDataBase.AddLoggingFunction(Flow(new DateTime(2026, 12, 2), 7), true);
			Assert.Single(objDataBase.GetLoggedData(objNode).GetDataBlocks());
		}

		[Theory]
		[InlineData(" Site A ", true, "Site A")]
		[InlineData("A/B", false, "A/B")]
		[InlineData("..", false, "..")]
		public void ObjectNamesMustNameAFile(string a_sName, bool a_bLegal, string a_sTrimmed)
		{
			// The name is trimmed in place through ref, so " Site A " becomes "Site A" and is
			// legal, while a slash or ".." is refused and the name comes back as given.
			Assert.Equal(a_bLegal, DataBase.IsLegalPWObjectName(ref a_sName));
			Assert.Equal(a_sTrimmed, a_sName);
		}
	}
}
