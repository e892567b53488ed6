/*
 * Checks the gap fill plug-in in three ways: how CheckGaps finds missing readings and jumps in a
 * site's logged data and stores them, how Gaps merges periods and cuts them to a scope, and how
 * the plug-in picks up its AutoGap schedule at start. MakeSite writes a site whose pressure series
 * has one missing reading and one three-interval jump, and other tests use it too. Each test gets
 * a TempSettings that sends configuration to a file in the temporary folder. Dispose closes it
 * before removing the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFill;
using DalleRex.Logger.XiLog.DB;
using DalleRex.PlugIn;
using Valmebex.Utilities;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>Gap detection and the AutoGap schedule of the gap fill plug-in (011); its request path is in SMSTests.</summary>
	public class GapFillTests : IDisposable
	{
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexGapFill");
		private readonly TempSettings m_objSettings;

		public GapFillTests()
		{
			m_objSettings = new TempSettings(Path.Combine(m_objFolder.Folder, "DalleRex.config"));
		}

		public void Dispose()
		{
			m_objSettings.Dispose();
			m_objFolder.Dispose();
		}

		/// <summary>
		/// A site with a pressure series "Pressure 1" from the start: four readings, the second missing, then a jump of
		/// three intervals, then four readings.
		/// </summary>
		internal static PWObject MakeSite(DataBase a_objDataBase, string a_sSite, string a_sFamily, TimeSpan a_tsInterval, DateTime a_dtStart)
		{
			PWObject objSite = a_objDataBase.AddPWObject(a_sSite, ObjectType.Site, null);
			objSite.PhoneNumber = "+447700900123";
			objSite.LoggerFamily = a_sFamily;
			a_objDataBase.SavePWObject(objSite);
			LoggingFunction objPressure = new LoggingFunction("Pressure 1", a_sSite, LoggingFunctionEnum.Pressure, ReadingsTypeEnum.Average, DataUnitsEnum.Metres, a_tsInterval);
			objPressure.AddLoggedDataBlock(a_dtStart, new double[] { 30, LoggingFunction.NO_VALUE, 31, 32 }, DataUnitsEnum.Metres);
			// The first block covers four intervals and the second starts seven intervals after
			// the start, so intervals 4 to 6 have no reading.
			objPressure.AddLoggedDataBlock(a_dtStart + TimeSpan.FromTicks(a_tsInterval.Ticks * 7), new double[] { 33, 34, 35, 36 }, DataUnitsEnum.Metres);
			a_objDataBase.AddLoggingFunction(objPressure, true);
			return objSite;
		}

		[Theory]
		[InlineData(15, true)]
		[InlineData(30, false)]
		public void CheckGapsStoresMissingReadingsAndJumpsOfShortIntervalSeries(int a_nMinutes, bool a_bChecked)
		{
			DataBase objDataBase = new DataBase(m_objFolder.Folder);
			DateTime dtStart = new DateTime(2026, 3, 2, 6, 0, 0);
			TimeSpan tsInterval = TimeSpan.FromMinutes(a_nMinutes);
			PWObject objSite = MakeSite(objDataBase, "Reservoir", XiLogConfig.XILOG_LOGGER_FAMILY, tsInterval, dtStart);
			GapFillCore objCore = new GapFillCore(objDataBase);

			objCore.CheckGaps(objSite);

			// read back from the site's GapInfo file
			List<Gaps> objGapList = new GapFillCore(objDataBase).AssignConfigData(objSite).GapList;
			// A 30-minute series is not checked, so nothing is stored for it.
			if (!a_bChecked)
			{
				Assert.Empty(objGapList);
				return;
			}
			Gaps objGaps = Assert.Single(objGapList);
			Assert.Equal("Pressure 1", objGaps.LoggingFunctionName);
			Assert.Equal("1", objGaps.Channel);
			Assert.Equal(LoggingFunctionEnum.Pressure, objGaps.Type.LoggingFunctionEnum);
			// For a 15-minute series from 06:00, the gaps start at 06:15, the missing reading, and
			// at 07:00, the first interval after the first block.
			Assert.Equal(new[] { dtStart + tsInterval, dtStart + TimeSpan.FromMinutes(60) }, objGaps.GapPeriods.Select(p => p.m_Start));
			// Each gap ends at the next reading that is present: 06:30, and 07:45, where the
			// second block starts.
			Assert.Equal(new[] { dtStart + TimeSpan.FromMinutes(30), dtStart + TimeSpan.FromMinutes(105) }, objGaps.GapPeriods.Select(p => p.m_End));
		}

		[Fact]
		public void GapsJoinWhereTheyMeetAndAreCutToTheScope()
		{
			DateTime dtDay = new DateTime(2026, 3, 2);
			Gaps objGaps = new Gaps("Reservoir - Pressure 1", TimeSpan.FromMinutes(15), new LoggingFunctionType(LoggingFunctionEnum.Pressure));
			objGaps.AddGap(dtDay.AddHours(23), dtDay.AddHours(25));
			objGaps.AddGap(dtDay.AddHours(1), TimeSpan.FromMinutes(15));
			// This gap starts where the 01:00 gap ends, so the two merge into one period from
			// 01:00 to 01:30.
			objGaps.AddGap(dtDay.AddHours(1.25), TimeSpan.FromMinutes(15));

			// Periods are ordered by start time, not by the order they were added.
			Assert.Equal(new[] { dtDay.AddHours(1), dtDay.AddHours(23) }, objGaps.GapPeriods.Select(p => p.m_Start));
			Assert.Equal(dtDay.AddHours(1.5), objGaps.GapPeriods[0].m_End);
			// The 23:00 to 01:00 gap crosses midnight, so it adds the next day's date.
			Assert.Equal(new[] { dtDay, dtDay.AddDays(1) }, objGaps.GapDates);
			// A scope from 02:00 to midnight drops the 01:00 gap and cuts the late gap at 24:00,
			// which also drops the second date.
			Gaps objInScope = objGaps.GetGapsInScope(new DateRange(dtDay.AddHours(2), dtDay.AddHours(24)));
			Assert.Equal(new[] { dtDay }, objInScope.GapDates);
			Assert.Equal(dtDay.AddHours(24), objInScope.GapPeriods.Single().m_End);
		}

		[Fact]
		public void StartTakesTheSettingsFromTheFileAndInheritsTheParentSchedule()
		{
			using (AppMainForm objForm = new AppMainForm(Path.Combine(m_objFolder.Folder, "data")))
			{
				GapFillExe objGapFill = objForm.PlugIns.OfType<GapFillExe>().Single();
				PWObject objSite = MakeSite(objForm.DataBase, "Reservoir", XiLogConfig.XILOG_LOGGER_FAMILY, TimeSpan.FromMinutes(15), DateTime.Today);
				PWObject objOther = MakeSite(objForm.DataBase, "Tower", XiLogConfig.XILOG_LOGGER_FAMILY, TimeSpan.FromMinutes(15), DateTime.Today);
				DateTime dtNow = DateTime.Now;
				// Seconds and smaller units are dropped, so the expected next run falls on a whole
				// minute.
				DateTime dtLastRun = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, 0);
				// The site's own entry has a 6-hour period, a last run of now and a 2-day scope,
				// with its last argument false.
				objGapFill.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.FromHours(6), dtLastRun, TimeSpan.FromDays(2), objSite, false));
				// Entries whose last argument is true are expected to take their schedule from the
				// site above them.
				objGapFill.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.Zero, DateTime.Today, TimeSpan.Zero, objSite.Children[0], true));
				objGapFill.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.Zero, DateTime.Today, TimeSpan.Zero, objOther.Children[0], true));
				objGapFill.StopFillGaps();

				objForm.Execute(new PlugCmd(this, "", "postinitall", null));

				List<AutoGapSettings> objSettings = objGapFill.Core.SettingsList;
				Assert.Equal(new[] { "Reservoir", "Reservoir\\Pressure 1", "Tower\\Pressure 1" }, objSettings.Select(p => p.PwSettingsObject.FullName));
				Assert.Same(objSite.Children[0], objSettings[1].PwSettingsObject);
				Assert.Equal(TimeSpan.FromDays(2), objSettings[1].Scope);
				// The next run is the inherited last run plus the 6-hour period.
				Assert.Equal(dtLastRun.AddHours(6), GapFillExe.GetNextRun(objSettings[1]));
				// Tower has no scheduled entry of its own for its child to inherit, so that child
				// never runs.
				Assert.Equal(DateTime.MaxValue, GapFillExe.GetNextRun(objSettings[2]));
				objGapFill.Term();
			}
		}
	}
}
