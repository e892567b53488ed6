/*
 * Tests the data side of the graph plug-in without WPF. TraceData turns a logging function into
 * trace points in chosen units and works out the minimum, maximum and total over the chart's view.
 * The database supplies event data and labels that the graph reads. MakeFunction writes 15-minute
 * readings from START, and MakeTraceData puts a trace on a date axis whose unit is one day from
 * START, so a reading's X is its index divided by 96. One test starts the main form to check that
 * the plug-in is loaded beside the program wherever WPF is present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Valmebex.Graph;
using Valmebex.Graph.DataModel;
using Valmebex.Graph.DataModel.AxisCalculation;
using Valmebex.GraphPlugin;
using Xunit;
using Range = Valmebex.Graph.DataModel.Range;

namespace DalleRex.Tests
{
	/// <summary>
	/// The graph plug-in (012) as far as it runs without WPF: how TraceData reads logged data into trace points and
	/// works out its summary, and the core members it rests on. GraphHost itself needs WPF (Windows only).
	/// </summary>
	public class GraphTests : IDisposable
	{
		private static readonly DateTime START = new DateTime(2026, 12, 1);
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexGraph");

		public void Dispose()
		{
			m_objFolder.Dispose();
		}

		private static LoggingFunction MakeFunction(LoggingFunctionEnum a_eType, ReadingsTypeEnum a_eReadings, DataUnitsEnum a_eUnits, params double[] a_dValues)
		{
			// Every series is named "Main Flow" at "Site A", and the event test expects that name
			// in the tree.
			LoggingFunction objFunction = new LoggingFunction("Main Flow", "Site A", a_eType, a_eReadings, a_eUnits, TimeSpan.FromMinutes(15));
			objFunction.AddLoggedDataBlock(START, a_dValues, a_eUnits);
			return objFunction;
		}

		/// <summary>A TraceData on a chart whose date axis counts days from START, as GraphHost sets it up.</summary>
		private static TraceData MakeTraceData(ChartModel a_objChart, LoggingFunction a_objFunction)
		{
			Trace objTrace = a_objChart.GetNewTrace(GraphHost.DATETIME_AXIS_KEY, TraceData.GetDataTypeKey(a_objFunction));
			// Each 15-minute reading moves X along by 1/96 of a day.
			objTrace.XAxis.AxisCalculator = AxisCalculators.GetDateTimeCalculator(START);
			return new TraceData(objTrace, a_objFunction);
		}

		[Fact]
		public void ProgramStartsWithTheGraphPlugInBesideIt()
		{
			// The plug-in assembly must sit next to the test binaries for the form to find it.
			Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Valmebex.GraphPlugin.dll")));
			using (AppMainForm objForm = new AppMainForm(m_objFolder.Folder))
			{
				// WPF is not there under Mono: the host passes over the plug-in's assembly; on Windows it loads it.
				bool bMono = Type.GetType("Mono.Runtime") != null;
				Assert.Equal(!bMono, objForm.PlugIns.Any(p => p.PlugID == "GraphPlugin"));
				// The tree gets its root node whether or not the plug-in loaded.
				Assert.NotNull(objForm.Tree.Nodes[0]);
			}
		}

		[Fact]
		public void ParsingConvertsReadingsAndBreaksTheLineAtMissingReadings()
		{
			LoggingFunction objFlow = MakeFunction(LoggingFunctionEnum.Flow, ReadingsTypeEnum.Average, DataUnitsEnum.LitresPerSec, 1, 2, LoggingFunction.NO_VALUE, LoggingFunction.NO_VALUE, 4);
			TraceData objData = MakeTraceData(new ChartModel(), objFlow);

			// The readings are parsed into m3/h, so each l/s reading is multiplied by 3.6.
			objData.ParseLoggingFunction(objFlow, AxisCalculators.GetDateTimeCalculator(START), new DataUnitsType(DataUnitsEnum.m3perhr));

			Assert.Equal(DataUnitsEnum.m3perhr, objData.Units.DataUnitsEnum);
			IList<PointBlock> objBlocks = objData.Trace.PointBlockList;
			// The two missing readings split the line into two points, then one.
			Assert.Equal(new[] { 2, 1 }, objBlocks.Select(b => b.PointList.Count));
			Assert.Equal(7.2, objBlocks[0].PointList[1].Y, 6);
			// 2 is the second reading, at 15 minutes, so X = 1/96 and Y = 7.2.
			Assert.Equal(1.0 / 96, objBlocks[0].PointList[1].X, 9);
			// 4 is the fifth reading, so X = 4/96 and Y = 14.4.
			Assert.Equal(4.0 / 96, objBlocks[1].PointList[0].X, 9);
			Assert.Equal(14.4, objBlocks[1].PointList[0].Y, 6);
		}

		[Theory]
		// Totals are kept for INST data: each reading (mm) times the 900 s interval, in mm.
		[InlineData(LoggingFunctionEnum.INST, ReadingsTypeEnum.Normal, 0.0, 1.0, 1.0, 5.0, 8100.0)]
		[InlineData(LoggingFunctionEnum.INST, ReadingsTypeEnum.Normal, 0.0, 1.0 / 96, 1.0, 3.0, 3600.0)]
		[InlineData(LoggingFunctionEnum.INST, ReadingsTypeEnum.Cumulative, 0.0, 1.0, 1.0, 5.0, double.NaN)]
		[InlineData(LoggingFunctionEnum.Rainfall, ReadingsTypeEnum.Normal, 1.0 / 96, 1.0, 3.0, 5.0, double.NaN)]
		public void MetricsFollowTheViewAndTotalOnlyInstData(LoggingFunctionEnum a_eType, ReadingsTypeEnum a_eReadings, double a_dViewStart, double a_dViewEnd, double a_dMin, double a_dMax, double a_dTotal)
		{
			// Readings 1, 3, missing and 5 sit at X = 0, 1/96, 2/96 and 3/96. A view from 0 to 1
			// covers all three present readings, for a total of (1 + 3 + 5) * 900 = 8100. A view
			// ending at 1/96 keeps only 1 and 3, for 3600. A view starting at 1/96 drops the 1, so
			// the minimum is 3. Cumulative INST data and Rainfall give NaN as the total.
			LoggingFunction objFunction = MakeFunction(a_eType, a_eReadings, DataUnitsEnum.Millimetres, 1, 3, LoggingFunction.NO_VALUE, 5);
			ChartModel objChart = new ChartModel();
			TraceData objData = MakeTraceData(objChart, objFunction);
			objData.ParseLoggingFunction(objFunction, AxisCalculators.GetDateTimeCalculator(START), new DataUnitsType(DataUnitsEnum.Millimetres));
			objChart.AddTrace(objData.Trace);

			// The metrics are read after the view changes, so they follow the new range.
			objChart.ViewRange(new Rect(new Point(a_dViewStart, 0), new Point(a_dViewEnd, 10)), false);

			Assert.Equal(a_dMin, objData.Min);
			Assert.Equal(a_dMax, objData.Max);
			Assert.Equal(a_dTotal, objData.Total);
			// The start date is the view's first day, shown as a short date before the first
			// space.
			Assert.Equal(START.AddDays(a_dViewStart).ToShortDateString(), objData.DateStart.Split(' ')[0]);
		}

		[Fact]
		public void EventDataIsFoundInTheTreeAndDerivedAtAnInterval()
		{
			DataBase objDataBase = new DataBase(m_objFolder.Folder);
			PWObject objSite = objDataBase.AddPWObject("Site A", ObjectType.Site, null);
			objDataBase.AddLoggingFunction(MakeFunction(LoggingFunctionEnum.Flow, ReadingsTypeEnum.Average, DataUnitsEnum.LitresPerSec, 1), false);
			// The event file is written straight into the site's folder, under the name the event
			// object will carry.
			File.WriteAllText(Path.Combine(objDataBase.GetDirectoryPath(objSite), "Meter 1" + DataBase.EVENT_DATA_EXTENSION),
				"<EventData SiteName='Site A'>" +
				"<Block Type='PulseCount' Channel='1' Units='Litres' UnitsPerPulse='10'>" +
				"<Event Time='2026-12-01T00:01:00' Value='3'/><Event Time='2026-12-01T00:05:00' Value='6'/><Event Time='2026-12-01T00:20:00' Value='18'/></Block>" +
				"<Block Type='BinaryStatus' Channel='1'><Event Time='2026-12-01T00:05:00' Value='1'/><Event Time='2026-12-01T00:20:00' Value='0'/></Block>" +
				"</EventData>");
			objDataBase.PopulateData(false);

			// What GraphHost collects from a dropped site: its meters and events.
			List<PWObject> objFound = new List<PWObject>();
			// The callback adds each Event or Meter node to the list passed in as state and
			// returns null.
			objDataBase.RecurseObjects(delegate(PWObject objObject, object objState, bool bFirst)
			{
				if (objObject.DataObjectType == ObjectType.Event || objObject.DataObjectType == ObjectType.Meter)
				{
					((List<PWObject>)objState).Add(objObject);
				}
				return null;
			}, objDataBase.RootPWObject.Children[0], objFound);
			// The logging function is found as Main Flow, ahead of Meter 1 from the event file.
			Assert.Equal(new[] { "Main Flow", "Meter 1" }, objFound.Select(o => o.Name));
			PWObject objEvent = objFound[1];
			Assert.Equal(EventDataBlockTypes.PulseCount, objEvent.CustomValues["EventDataType"]);

			EventData objEventData = objDataBase.GetEventData(objEvent);
			EventDataBlock objPulses = objEventData.GetEventDataBlock(EventDataBlockTypes.PulseCount, (string)objEvent.CustomValues["Channel"]);
			// The raw function keeps one block per event, three here.
			LoggingFunction objRaw = objEventData.CreateNonDerivedLoggingFunction(objPulses);
			// Each event value is a count of 10-litre pulses. 3 + 6 pulses fall between 00:00 and
			// 00:15, which is 90 litres over 900 s, or 0.1 l/s. 18 pulses fall in the next
			// interval, which is 180 litres, or 0.2 l/s.
			LoggingFunction objFlow = objEventData.CreateDerivedLoggingFunction(TimeSpan.FromMinutes(15), objPulses);
			// The running total adds 90 and then 180 litres, giving 90 and 270.
			LoggingFunction objTotal = objFlow.CreateDerivedCumulativeTotalLoggingFunction(objFlow.DataInterval, DataUnitsEnum.Litres);
			// The status is on from 00:05 to 00:20: for 10 of the first 15 minutes, 66.667%, and 5
			// of the next, 33.333%.
			LoggingFunction objStatus = objEventData.CreateDerivedLoggingFunction(TimeSpan.FromMinutes(15), objEventData.GetEventDataBlock(EventDataBlockTypes.BinaryStatus, "1"));

			Assert.False(objRaw.IsDerived);
			Assert.Equal(3, objRaw.GetDataBlocks().Count);
			Assert.Equal(new[] { 0.1, 0.2 }, Readings(objFlow));
			Assert.Equal(new[] { 90.0, 270.0 }, Readings(objTotal));
			Assert.Equal(new[] { 66.667, 33.333 }, Readings(objStatus));
			// All can be worked out again from the same event block (GraphHost's interval combo).
			Assert.True(objTotal.IsDerived && objTotal.DerivedEventDataBlock == objPulses && objTotal.DerivedDataOrigin == objFlow.DerivedDataOrigin);
			Assert.Equal(EventDataBlockTypes.PulseCount, TraceData.GetEventBlockType(objTotal));
		}

		private static double[] Readings(LoggingFunction a_objFunction)
		{
			// Reads only the first block, rounded to three places so the divided values compare
			// exactly.
			return ((LoggedDataBlock)a_objFunction.GetDataBlocks()[0]).DataReadings.Cast<double>().Select(d => Math.Round(d, 3)).ToArray();
		}

		[Fact]
		public void LabelsAreSavedWithTheLoggedData()
		{
			DataBase objDataBase = new DataBase(m_objFolder.Folder);
			LoggingFunction objFlow = MakeFunction(LoggingFunctionEnum.Flow, ReadingsTypeEnum.Average, DataUnitsEnum.LitresPerSec, 1, 2);
			LoggingFunction.DataLabel objLabel = new LoggingFunction.DataLabel(new LoggingFunction.DataLabel.SerialRect(0.5, 1.5, 100, 100), START, "Burst");
			objLabel.Version = LoggingFunction.DataLabel.VersionEnum.CURRENT_VERSION;
			objFlow.DataLabels.Add(objLabel);

			// AddLoggingFunction stores the function together with its labels and returns the node
			// it is stored under.
			PWObject objNode = objDataBase.AddLoggingFunction(objFlow, false);

			// Reading the node back comes from stored data, so the text, the rectangle position
			// and the version must all survive the round trip.
			LoggingFunction.DataLabel objRead = objDataBase.GetLoggedData(objNode).DataLabels.Single();
			Assert.Equal(new object[] { "Burst", 0.5, 1.5, LoggingFunction.DataLabel.VersionEnum.CURRENT_VERSION },
				new object[] { objRead.Text, objRead.LabelRectangle.X, objRead.LabelRectangle.Y, objRead.Version });
		}
	}
}
