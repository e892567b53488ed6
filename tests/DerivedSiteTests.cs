/*
 * Builds a database in a temporary folder with one zone group holding two sites, then checks a
 * derived site that subtracts the outlet flow from the inlet flow. The inlet is a 5-minute flow
 * with a one-hour hole, and the outlet is a 15-minute flow. Each test makes its site through
 * NewSite, which attaches the inlet as input and the outlet as output before naming it. Values
 * flattens the derived readings so they can be compared with Expected, which recomputes each
 * 15-minute sample by hand. Tests save the site, reopen the folder as a fresh DataBase and load it
 * again to check that flows, readings, gap fill and location survive; one test drives the editor
 * through the main form's tree menu.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Valmebex.DerivedSite;
using Xunit;

namespace DalleRex.Tests
{
	public class DerivedSiteTests : IDisposable
	{
		/// <summary>
		/// Two days from here hold 576 inlet readings and 192 outlet samples, so the derived series
		/// ends at its last 15-minute sample, 23:45 on the second day.
		/// </summary>
		private static readonly DateTime m_dtDay1 = new DateTime(2024, 3, 1);
		// Inlet: 5-minute readings in l/s, 10 + i % 7, none from 12:00 to 13:00 on day 2 (readings 432 to 444), so its
		// second block starts inside the 13:00 sample. Outlet: 15-minute readings in m3/h, alternately 1 and 2 l/s.
		private const int GAP_FIRST = 432, GAP_END = 445;
		/// <summary>
		/// Dispose removes this folder and everything the database wrote into it.
		/// </summary>
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexDerived");
		private readonly DataBase m_objDataBase;
		/// <summary>
		/// This is the parent group of both source sites and of every derived site built here.
		/// </summary>
		private readonly PWObject m_objZone;

		public DerivedSiteTests()
		{
			m_objDataBase = new DataBase(m_objFolder.Folder);
			m_objZone = m_objDataBase.AddPWObject("Zone A", ObjectType.Group, null);
			m_objDataBase.AddPWObject("Inlet", ObjectType.Site, m_objZone);
			m_objDataBase.AddPWObject("Outlet", ObjectType.Site, m_objZone);
			LoggingFunction objInlet = new LoggingFunction("Flow", "Inlet", LoggingFunctionEnum.Flow, ReadingsTypeEnum.Average, DataUnitsEnum.LitresPerSec, TimeSpan.FromMinutes(5));
			// The first block stops just before the hole. The second starts at 5 * 445 minutes and
			// keeps the reading index, so Inlet(i) stays tied to the time of reading i.
			objInlet.AddLoggedDataBlock(m_dtDay1, Enumerable.Range(0, GAP_FIRST).Select(i => Inlet(i)).ToArray(), DataUnitsEnum.LitresPerSec);
			objInlet.AddLoggedDataBlock(m_dtDay1.AddMinutes(5 * GAP_END), Enumerable.Range(GAP_END, 576 - GAP_END).Select(i => Inlet(i)).ToArray(), DataUnitsEnum.LitresPerSec);
			m_objDataBase.AddLoggingFunction(objInlet, false);
			LoggingFunction objOutlet = new LoggingFunction("Flow", "Outlet", LoggingFunctionEnum.Flow, ReadingsTypeEnum.Average, DataUnitsEnum.m3perhr, TimeSpan.FromMinutes(15));
			// Outlet readings are stored in m3/h, which is 3.6 times the l/s value, so the derived
			// site must bring them back to l/s before it subtracts them.
			objOutlet.AddLoggedDataBlock(m_dtDay1, Enumerable.Range(0, 192).Select(k => 3.6 * Outlet(k)).ToArray(), DataUnitsEnum.m3perhr);
			m_objDataBase.AddLoggingFunction(objOutlet, false);
		}

		public void Dispose()
		{
			m_objFolder.Dispose();
		}

		private static double Inlet(int i) { return 10 + i % 7; }
		private static double Outlet(int k) { return 1 + k % 2; }

		/// <summary>Sample k by hand: the mean of the three inlet readings of its 15 minutes less the outlet, in l/s.</summary>
		private static double Expected(int k)
		{
			// One missing inlet reading in the window makes the whole sample missing. For k = 0
			// the readings 10, 11 and 12 average 11, less 1, giving 10; for k = 1 the readings 13,
			// 14 and 15 average 14, less 2, giving 12.
			return Enumerable.Range(3 * k, 3).Any(i => i >= GAP_FIRST && i < GAP_END) ? LoggingFunction.NO_VALUE : Enumerable.Range(3 * k, 3).Average(i => Inlet(i)) - Outlet(k);
		}

		private DerivedSite NewSite(string a_sName)
		{
			// NewSite passes true for a site built in memory, while loading a stored site passes
			// false.
			DerivedSite objSite = new DerivedSite(m_objDataBase, m_objZone, true);
			objSite.AddFlow(new Flow(objSite, Source("Inlet"), LoggingFunctionSkeleton.eType.INPUT, null, false, false, true), true);
			objSite.AddFlow(new Flow(objSite, Source("Outlet"), LoggingFunctionSkeleton.eType.OUTPUT, null, false, false, true), true);
			// The name is set last, after both flows are attached.
			objSite.SetDetails(a_sName, false);
			return objSite;
		}

		private PWObject Source(string a_sSite)
		{
			// Finds the logging function named Flow beneath the named site.
			return m_objDataBase.FindObject("Flow", ObjectType.LoggingFunction, m_objDataBase.FindSite(a_sSite), true);
		}

		private static double[] Values(DerivedSite a_objSite)
		{
			// Joins the readings of every block of the derived average flow in block order, so
			// missing samples stored as NO_VALUE keep their positions.
			return a_objSite.GetAverageDerivedFlow().GetDataBlocks().Cast<LoggedDataBlock>().SelectMany(b => b.DataReadings.Cast<double>()).ToArray();
		}

		[Fact]
		public void DerivedFlowIsInputLessOutputOnTheSiteIntervalAndComesBackFromTheDataBase()
		{
			DerivedSite objSite = NewSite("Zone A net");
			// The derived site uses the outlet's 15-minute interval (900 seconds), not the inlet's
			// 5 minutes.
			Assert.Equal(900, objSite.GetIntervalSeconds(false));
			Assert.Equal("l/s", objSite.GetUnits(false).Abreviation);
			Assert.Equal(m_dtDay1.AddDays(2).AddMinutes(-15), objSite.GetEndDateTime(false));
			double[] dExpected = Enumerable.Range(0, 192).Select(k => Expected(k)).ToArray();
			Assert.Equal(dExpected, Values(objSite), new DoubleComparer());
			Assert.True(objSite.IsOKToSave("Zone A net"));

			objSite.Save();

			// A new DataBase on the same folder sees only what Save wrote to disk.
			DataBase objReopened = new DataBase(m_objFolder.Folder);
			PWObject objStored = objReopened.FindObject("Zone A net", ObjectType.DerivedSite, null, false);
			Assert.Equal("Zone A\\Zone A net", objStored.FullName);
			// The derived readings are stored as a FLOW child of the site node.
			LoggingFunction objDerived = objReopened.GetLoggedData(objStored.Children.Single(c => c.DataObjectType == ObjectType.FLOW));
			Assert.Equal(DataUnitsEnum.LitresPerSec, objDerived.DataUnits.DataUnitsEnum);
			Assert.Equal(dExpected, objDerived.GetDataBlocks().Cast<LoggedDataBlock>().SelectMany(b => b.DataReadings.Cast<double>()), new DoubleComparer());
			DerivedSite objLoaded = new DerivedSite(objReopened, objStored, false);
			Assert.Equal(new[] { "Inlet" }, objLoaded.InputFlows.Cast<Flow>().Select(f => f.SiteName));
			Assert.Equal(new[] { "Outlet" }, objLoaded.OutputFlows.Cast<Flow>().Select(f => f.SiteName));
			Assert.Equal(dExpected, Values(objLoaded), new DoubleComparer());
			// A clone of a loaded site must compare equal to it.
			Assert.True(objLoaded.IsEqualTo(objLoaded.Clone()));
		}

		[Theory]
		[InlineData(GapFillMethod.eType.eNone)]
		[InlineData(GapFillMethod.eType.eZero)]
		[InlineData(GapFillMethod.eType.USER_VALUE)]
		[InlineData(GapFillMethod.eType.COPY_FROM_DATE)]
		public void GapsAreFilledByTheMethodAndTheMethodIsKept(GapFillMethod.eType a_eType)
		{
			DerivedSite objSite = NewSite("Zone A net");
			GapFillMethod objMethod = new GapFillMethod(a_eType);
			// Every field is set whatever the type, so each case has whatever inputs its method
			// reads.
			objMethod.m_Value = 5;
			objMethod.m_FillFromDate = m_dtDay1.AddDays(1);
			objMethod.m_ToDate = m_dtDay1.AddDays(2).AddMinutes(-15);
			// Copying from the first day into the second day shifts by one day, which is 96
			// samples, hence Expected(k - 96).
			objMethod.m_CopiedFromDate = m_dtDay1;
			objSite.FillGaps(objMethod);
			objSite.Save();

			DerivedSite objLoaded = new DerivedSite(m_objDataBase, m_objDataBase.FindObject("Zone A net", ObjectType.DerivedSite, null, false), false);
			Assert.True(objLoaded.GetGapFillMethod().IsEqualTo(objMethod));
			double[] dValues = Values(objLoaded);
			// m_bFilled holds one flag per reading and marks those written by the fill.
			bool[] bFilled = objLoaded.GetAverageDerivedFlow().GetDataBlocks().Cast<LoggedDataBlock>().SelectMany(b => b.m_bFilled).ToArray();
			for (int k = 0; k < 192; k++)
			{
				// Samples 144 to 148 are the ones the inlet hole leaves incomplete.
				bool bGap = k >= 144 && k <= 148;
				double dExpected = !bGap ? Expected(k) : a_eType == GapFillMethod.eType.eZero ? 0 : a_eType == GapFillMethod.eType.eFixed ? 5
					: a_eType == GapFillMethod.eType.eFromDate ? Expected(k - 96) : LoggingFunction.NO_VALUE;
				Assert.Equal(dExpected, dValues[k], 9);
				// A reading counts as filled only inside the gap, and only when the method is not
				// eNone.
				Assert.Equal(bGap && a_eType != GapFillMethod.eType.eNone, bFilled[k]);
			}
		}

		[Fact]
		public void CopyFillStopsWhereTheCopiedReadingsEnd()
		{
			DerivedSite objSite = NewSite("Zone A net");
			GapFillMethod objMethod = new GapFillMethod(GapFillMethod.eType.COPY_FROM_DATE);
			objMethod.m_FillFromDate = m_dtDay1;
			objMethod.m_ToDate = m_dtDay1.AddDays(2).AddMinutes(-15);
			objMethod.m_CopiedFromDate = m_dtDay1.AddHours(11);

			objSite.FillGaps(objMethod);

			// the gap (samples 144 to 148) is copied from 11 hours (44 samples) later; the last one would come from
			// past the end of the flow, so it stays empty
			double[] dValues = Values(objSite);
			Assert.Equal(Enumerable.Range(188, 4).Select(k => Expected(k)).Concat(new[] { LoggingFunction.NO_VALUE }), dValues.Skip(144).Take(5), new DoubleComparer());
		}

		[Theory]
		[InlineData("Zone A net", true, "")]
		[InlineData("Inlet", false, "A site of that name already exists.")]
		[InlineData("North/South", false, "The name is empty or contains illegal characters.")]
		[InlineData("  ", false, "The name is empty or contains illegal characters.")]
		public void NameMustBeLegalAndNotAnotherSites(string a_sName, bool a_bValid, string a_sError)
		{
			string sError = null;
			// The site named "x" is never saved, so only the stored sites can clash. On success
			// the error comes back as an empty string rather than the null it started as.
			Assert.Equal(a_bValid, NewSite("x").IsValidName(a_sName, ref sError));
			Assert.Equal(a_sError, sError);
		}

		[Fact]
		public void SavingAStoredSiteRenamesAndMovesIt()
		{
			NewSite("Zone A net").Save();
			PWObject objZoneB = m_objDataBase.AddPWObject("Zone B", ObjectType.Group, null);
			string sOldName = null;
			// Captures the old name that the rename event passes when the stored site is saved
			// under its new name.
			m_objDataBase.OnRenamePWObjectEventHandler += delegate(object sender, RenamePWObjectEventArgs e) { sOldName = e.OldName; };
			DerivedSite objSite = new DerivedSite(m_objDataBase, m_objDataBase.FindObject("Zone A net", ObjectType.DerivedSite, null, false), false);
			objSite.SetDetails("Zone B net", false);
			objSite.SetGroup(objZoneB);
			objSite.Save();

			Assert.Equal("Zone A net", sOldName);
			// After the move, the old folder under Zone A must be gone.
			Assert.False(Directory.Exists(Path.Combine(m_objFolder.Folder, "Zone A", "Zone A net")));
			DataBase objReopened = new DataBase(m_objFolder.Folder);
			PWObject objStored = objReopened.FindObject("Zone B net", ObjectType.DerivedSite, null, false);
			Assert.Equal("Zone B\\Zone B net", objStored.FullName);
			// The site's single child logging function now carries the new site name.
			Assert.Equal("Zone B net", objReopened.GetLoggingFunction(objStored.Children.Single(), false).SiteName);
			// Both the input and the output flow are still attached after the rename and move.
			Assert.Equal(2, new DerivedSite(objReopened, objStored, false).GetAverageFlows().Count);
		}

		[Fact]
		public void TheTreeOpensTheEditorOnADerivedSite()
		{
			NewSite("Zone A net").Save();
			using (AppMainForm objForm = new AppMainForm(m_objFolder.Folder))
			{
				Assert.Contains(objForm.PlugIns, p => p is DerivedSitePlugIn);
				// The zone's own context menu offers to create a new derived site.
				Assert.Contains(objForm.CreateContextMenu(m_objZone).MenuItems.Cast<MenuItem>(), m => m.Text == "New derived site...");
				PWObject objStored = objForm.DataBase.FindObject("Zone A net", ObjectType.DerivedSite, null, false);
				MenuItem objEdit = objForm.CreateContextMenu(objStored).MenuItems.Cast<MenuItem>().Single(m => m.Text == "Edit derived site...");

				objEdit.PerformClick();

				DerivedSiteView objView = objForm.MdiChildren.OfType<DerivedSiteView>().Single();
				Assert.Equal("Derived Site - Zone A net", objView.Text);
				ListView objValues = (ListView)objView.Controls.Find("listViewFlowMeasurements", true).Single();
				// "10" and "12" are Expected(0) and Expected(1), the first two derived samples.
				Assert.Equal(new[] { "10", "12" }, objValues.Items.Cast<ListViewItem>().Take(2).Select(i => i.Text));
				// an unchanged site closes without asking to save
				Assert.False(objView.Controls.Find("buttonSave", true).Single().Enabled);
				objView.Close();
				Assert.Empty(objForm.MdiChildren);
			}
		}

		/// <summary>
		/// Treats readings within 1e-9 of each other as equal, so rounding in the unit conversion
		/// and the averages still passes.
		/// </summary>
		private class DoubleComparer : System.Collections.Generic.IEqualityComparer<double>
		{
			public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-9; }
			/// <summary>
			/// A constant hash sends every pair on to Equals; hashing the value itself would
			/// separate numbers that Equals counts as equal.
			/// </summary>
			public int GetHashCode(double a) { return 0; }
		}
	}
}
