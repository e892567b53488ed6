/*
 * Tests the unit classes: flow and time conversions, splitting a flow unit into volume and time,
 * the smallest unit of a kind, and the order of the flow table. It also checks the mapping to and
 * from DataUnitsEnum codes in both directions, including codes that have no match.
 */
using DalleRex.CommonData;
using Valmebex.Measure;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 014 Valmebex.Measure: unit tables, conversions and the mapping to the host's unit codes.
	/// </summary>
	public class MeasureTests
	{
		/// <summary>
		/// 3.6 m³/h is 3600 l in 3600 s, so 1 l/s. 1 l/s over the 86400 s of a day is 86400 l,
		/// which is 0.0864 ML per day. Results are compared to 3 decimal places.
		/// </summary>
		[Theory]
		[InlineData(FlowUnit.Units.m3perhour, 3.6, FlowUnit.Units.lpersecond, 1.0)]
		[InlineData(FlowUnit.Units.lpersecond, 1.0, FlowUnit.Units.MLperday, 0.0864)]
		[InlineData(FlowUnit.Units.usgalperminute, 15.850323141, FlowUnit.Units.lpersecond, 1.0)]
		[InlineData(FlowUnit.Units.feet3persecond, 1.0, FlowUnit.Units.lperminute, 1699.0108)]
		public void FlowConvertsThroughLitresPerSecond(FlowUnit.Units from, double value, FlowUnit.Units to, double expected)
		{
			Assert.Equal(expected, new FlowUnit(from).ConvertTo(value, new FlowUnit(to)), 3);
		}

		/// <summary>
		/// 2 hours give 120 minutes, and 43200 seconds are half of an 86400-second day; compared to
		/// 9 decimal places.
		/// </summary>
		[Theory]
		[InlineData(TimeUnit.eType.hours, 2.0, TimeUnit.eType.minutes, 120.0)]
		[InlineData(TimeUnit.eType.seconds, 43200.0, TimeUnit.eType.days, 0.5)]
		public void TimeConvertsByLength(TimeUnit.eType from, double value, TimeUnit.eType to, double expected)
		{
			Assert.Equal(expected, new TimeUnit(from).ConvertTo(value, new TimeUnit(to)), 9);
		}

		[Fact]
		public void FlowSplitsIntoVolumeAndTimeAndClones()
		{
			FlowUnit unit = new FlowUnit(FlowUnit.Units.m3perhour);
			Assert.Equal(VolumeUnit.Units.m3, unit.ToVolumeUnit().GetUnit());
			// The clone is compared through IsEqualTo and must keep the abbreviation h.
			Unit time = unit.ToTimeUnit().Clone();
			Assert.True(time.IsEqualTo(new TimeUnit(TimeUnit.eType.hours)));
			Assert.Equal("h", time.Abreviation);
		}

		[Fact]
		public void SmallestUnitIsTheShortestTimeAndTheLeastVolume()
		{
			// GetSmallest takes the unit's type, not its value. It gives ml for volume even when
			// asked from a litre unit, and seconds for time even when asked from hours, the latter
			// checked through Index.
			Assert.Equal(VolumeUnit.Units.ml, ((VolumeUnit)Unit.GetSmallest(new VolumeUnit(VolumeUnit.Units.l).GetType())).GetUnit());
			Assert.Equal((int)TimeUnit.eType.seconds, Unit.GetSmallest(new TimeUnit(TimeUnit.eType.hours).GetType()).Index);
		}

		[Fact]
		public void FlowTableIsInEnumOrderForComboIndexes()
		{
			// Each unit sits at the index equal to its enum value, so a combo index can be cast to
			// the enum.
			FlowUnit[] units = FlowUnit.GetUnits();
			Assert.Equal(FlowUnit.Units.MetresPerSecond, units[(int)FlowUnit.Units.MetresPerSecond].GetUnit());
			Assert.Equal("m/s", units[(int)FlowUnit.Units.MetresPerSecond].Abreviation);
		}

		[Theory]
		[InlineData(DataUnitsEnum.lpersec, FlowUnit.Units.lpersecond)]
		[InlineData(DataUnitsEnum.m3perhr, FlowUnit.Units.m3perhour)]
		[InlineData(DataUnitsEnum.USMilGPD, FlowUnit.Units.usmegagalperday)]
		[InlineData(DataUnitsEnum.cuft_min, FlowUnit.Units.feet3perminute)]
		public void FlowMapsToAndFromDataUnits(DataUnitsEnum code, FlowUnit.Units units)
		{
			// Each code must turn into the unit, and the unit back into the same code.
			FlowUnit unit = new FlowUnit(new DataUnitsType(code));
			Assert.Equal(units, unit.GetUnit());
			Assert.Equal(code, unit.GetDataUnitsEnum());
		}

		[Theory]
		[InlineData(DataUnitsEnum.cu_meter, VolumeUnit.Units.m3)]
		[InlineData(DataUnitsEnum.US_miliongal, VolumeUnit.Units.USMgal)]
		public void VolumeMapsToAndFromDataUnits(DataUnitsEnum code, VolumeUnit.Units units)
		{
			VolumeUnit unit = new VolumeUnit(new DataUnitsType(code));
			Assert.Equal(units, unit.GetUnit());
			Assert.Equal(code, unit.GetDataUnitsEnum());
		}

		[Fact]
		public void UnmappedCodesGiveNoUnitAndNoCode()
		{
			// Bar has no flow unit, so the flow unit has an empty abbreviation. ML per day and hl
			// have no host code and give Undefined.
			FlowUnit flow = new FlowUnit(new DataUnitsType(DataUnitsEnum.Bar));
			Assert.Equal("", flow.Abreviation);
			Assert.Equal(DataUnitsEnum.Undefined, new FlowUnit(FlowUnit.Units.MLperday).GetDataUnitsEnum());
			Assert.Equal(DataUnitsEnum.Undefined, new VolumeUnit(VolumeUnit.Units.hl).GetDataUnitsEnum());
		}
	}
}
