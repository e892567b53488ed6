/*
 * Pins DataUnitsType down with worked values: conversion within one kind of quantity, refusal to
 * convert between kinds, a round trip of every enum value through its texts, case handling in
 * Parse, default units for a logging function, and the list of units a kind can be converted to.
 */
using System;
using DalleRex.CommonData;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 023 DalleRex.CommonData: DataUnitsType descriptions, parsing, defaults and conversion.
	/// </summary>
	public class DataUnitsTests
	{
		/// <summary>
		/// 3.6 m3/h is 1 l/s since 1 m3/h is 1000 litres over 3600 seconds; 1 megalitre is 1000 m3;
		/// 300 K is 26.85 °C; 1 bar is about 14.5038 psi; the last argument of Assert.Equal
		/// compares to three decimal places.
		/// </summary>
		[Theory]
		[InlineData(DataUnitsEnum.m3perhr, 3.6, DataUnitsEnum.lpersec, 1.0)]
		[InlineData(DataUnitsEnum.MegaLitres, 1.0, DataUnitsEnum.cu_meter, 1000.0)]
		[InlineData(DataUnitsEnum.K, 300.0, DataUnitsEnum.DegC, 26.85)]
		[InlineData(DataUnitsEnum.Bar, 1.0, DataUnitsEnum.Psig, 14.5038)]
		public void ConvertsWithinAKind(DataUnitsEnum from, double value, DataUnitsEnum to, double expected)
		{
			Assert.Equal(expected, DataUnitsType.ConvertUnits(value, from, to), 3);
		}

		/// <summary>
		/// A rate cannot become a volume, and Flow is a general kind rather than one unit;
		/// TryConvertUnits reports false and ConvertUnits hands back 5.0 unchanged.
		/// </summary>
		[Theory]
		[InlineData(DataUnitsEnum.lpersec, DataUnitsEnum.Litres)]
		[InlineData(DataUnitsEnum.Flow, DataUnitsEnum.lpersec)]
		public void DoesNotConvertAcrossKindsOrCategories(DataUnitsEnum from, DataUnitsEnum to)
		{
			double result;
			Assert.False(DataUnitsType.TryConvertUnits(5.0, from, to, out result));
			Assert.Equal(5.0, DataUnitsType.ConvertUnits(5.0, from, to));
		}

		[Fact]
		public void EveryUnitRoundTripsThroughItsTexts()
		{
			foreach (DataUnitsEnum units in Enum.GetValues(typeof(DataUnitsEnum)))
			{
				DataUnitsType type = new DataUnitsType(units);
				Assert.Equal(units, (DataUnitsEnum)DataUnitsType.Parse(type.ToString()));
				Assert.Equal(units, (DataUnitsEnum)DataUnitsType.Parse(type.Description, true));
				// ToString(true, true) must give a text that parses back to an equal
				// DataUnitsType, not merely to the same enum value.
				Assert.Equal(type, DataUnitsType.Parse(type.ToString(true, true)));
			}
		}

		[Fact]
		public void ParseIgnoresCaseUnlessAsked()
		{
			// By default Parse trims and ignores case, so " BAR " is Bar; passing true makes it
			// match case, and an unknown name throws ArgumentException.
			DataUnitsEnum bar = DataUnitsType.Parse(" BAR ");
			Assert.Equal(DataUnitsEnum.Bar, bar);
			Assert.Throws<ArgumentException>(() => DataUnitsType.Parse("BAR", true));
			Assert.Throws<ArgumentException>(() => DataUnitsType.Parse("furlongs"));
		}

		/// <summary>
		/// The given units decide the default where they name a kind, as Volume under Flow gives
		/// l/s or Derived_Pressure_1 gives Bar; Default under Event gives Undefined.
		/// </summary>
		[Theory]
		[InlineData(LoggingFunctionEnum.Flow, DataUnitsEnum.Volume, DataUnitsEnum.LitresPerSec)]
		[InlineData(LoggingFunctionEnum.FlowLogging, DataUnitsEnum.cu_meter, DataUnitsEnum.M3)]
		[InlineData(LoggingFunctionEnum.Pressure, DataUnitsEnum.Derived_Pressure_1, DataUnitsEnum.Bar)]
		[InlineData(LoggingFunctionEnum.ACCUMULATOR, DataUnitsEnum.Metres, DataUnitsEnum.Millimetres)]
		[InlineData(LoggingFunctionEnum.Event, DataUnitsEnum.Default, DataUnitsEnum.Undefined)]
		public void DefaultUnitsFollowTheUnitsElseTheKind(LoggingFunctionEnum function, DataUnitsEnum units, DataUnitsEnum expected)
		{
			Assert.Equal(expected, DataUnitsType.GetDefaultUnits(function, units));
		}

		[Fact]
		public void ConvertableUnitsListTheKindOrNull()
		{
			DataUnitsType[] pressures = DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.Derived_Pressure_1);
			Assert.Contains(new DataUnitsType(DataUnitsEnum.Psig), pressures);
			Assert.DoesNotContain(new DataUnitsType(DataUnitsEnum.UnitsPressure), pressures);
			// Event with Undefined units has no kind to convert within, so null comes back rather
			// than an empty array.
			Assert.Null(DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Event, DataUnitsEnum.Undefined));
		}

		[Fact]
		public void AliasesAreOneUnit()
		{
			// lpersec and LitresPerSecond are separate enum names, yet == treats them as one unit.
			Assert.True(new DataUnitsType(DataUnitsEnum.lpersec) == new DataUnitsType(DataUnitsEnum.LitresPerSecond));
		}
	}
}
