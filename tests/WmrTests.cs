using System;
using DalleRex.CommonData;
using Valmebex.Logger.XiLog.Wmr.DB;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 020: the WMR calculations, flash fire and the property checker, on values worked out by hand.
	/// </summary>
	public class WmrTests
	{
		[Theory]
		// 120 pulses a minute are 2 a second; "off" units and an FRM of 0 give 1 (no division by zero later)
		[InlineData(120f, DataUnitsEnum.PulsesPerMinute, 2.0)]
		[InlineData(5f, DataUnitsEnum.OffDataUnits, 1.0)]
		[InlineData(0f, DataUnitsEnum.PulsesPerMinute, 1.0)]
		public void FCal_IsTheFRMPerSecond(float a_fFRM, DataUnitsEnum a_eUnits, double a_dExpected)
		{
			Assert.Equal(a_dExpected, XiLogWmrCalculations.GetFCal(a_fFRM, a_eUnits), 9);
		}

		[Theory]
		// litres: 1000 / FCAL; gallons and cubic feet: 1 / FCAL; other units keep the base 1
		[InlineData(DataUnitsEnum.Litres, 0.5f, 2000.0)]
		[InlineData(DataUnitsEnum.USGallons, 0.25f, 4.0)]
		[InlineData(DataUnitsEnum.M3, 0.5f, 2.0)]
		public void PIR_IsTheBaseOverFCal(DataUnitsEnum a_eUnits, float a_fFCal, double a_dExpected)
		{
			Assert.Equal(a_dExpected, XiLogWmrCalculations.CalculatePIRvalue(a_eUnits, a_fFCal), 9);
		}

		[Fact]
		public void FRM_IsTheInverseOfFCal()
		{
			Assert.Equal(120f, XiLogWmrCalculations.CalculateFRMvalue(DataUnitsEnum.PulsesPerMinute, 2.0), 3);
		}

		[Theory]
		[InlineData(WmrSensorType.SensorEnum.SingleChannel, 1, 0, true)]
		[InlineData(WmrSensorType.SensorEnum.SingleChannelAlarm, 0, 1, false)]
		[InlineData(WmrSensorType.SensorEnum.BiDirectional, 1, 0, false)]
		[InlineData(WmrSensorType.SensorEnum.Independant, 1, 1, true)]
		[InlineData((WmrSensorType.SensorEnum)5, 1, 1, false)]
		public void FlashFire_IsReadFromTheChannelsOfTheSensorType(WmrSensorType.SensorEnum a_eSensor, int a_iA, int a_iB, bool a_bExpected)
		{
			Assert.Equal(a_bExpected, XiLogWmrCalculations.GetFlashFire(a_eSensor, a_iA, a_iB));
		}

		[Theory]
		// single channel types fire A only and force B off; two-channel types set both; no logging leaves them
		[InlineData(WmrSensorType.SensorEnum.SingleChannel, 1, 0)]
		[InlineData(WmrSensorType.SensorEnum.Independant, 1, 1)]
		[InlineData(WmrSensorType.SensorEnum.NoLogging, 0, 1)]
		public void SetFlashFire_SetsTheChannelsOfTheSensorType(WmrSensorType.SensorEnum a_eSensor, int a_iA, int a_iB)
		{
			XiLogWMRLoggerConfig objConfig = new XiLogWMRLoggerConfig();
			objConfig.SensorType = (int)a_eSensor;
			((XiLogWMRChannelConfig)objConfig.Channels[1]).FlashFire = 1;
			XiLogWmrCalculations.SetFlashFire(ref objConfig, true);
			Assert.Equal(new[] { a_iA, a_iB }, new[] { ((XiLogWMRChannelConfig)objConfig.Channels[0]).FlashFire, ((XiLogWMRChannelConfig)objConfig.Channels[1]).FlashFire });
		}

		[Theory]
		// names match whatever their case; either channel's flash fire, PIR or FRM resends the channel configuration
		[InlineData("SensorType", "", "", true)]
		[InlineData("credit", "x", "PIR", true)]
		[InlineData("credit", "FlashFire", "", true)]
		[InlineData("credit", "meterflowindex", "", false)]
		public void ChannelConfiguration_IsResentForItsProperties(string a_sModule, string a_sChannelA, string a_sChannelB, bool a_bExpected)
		{
			Assert.Equal(a_bExpected, XiLogWmrPropertyChecker.SendChannelConfigurationDigital(new[] { a_sModule }, new[] { a_sChannelA }, a_sChannelB.Length == 0 ? null : new[] { a_sChannelB }));
		}

		[Fact]
		public void OtherBlocks_AreResentForTheirProperties()
		{
			string[] arChanged = { "Day", "EnableSmsReceipt", "HIGHALARMB", "Credit" };
			Assert.True(XiLogWmrPropertyChecker.SendMessageTransmitTime(arChanged));
			Assert.True(XiLogWmrPropertyChecker.SendMessageReceiveTime(arChanged));
			Assert.True(XiLogWmrPropertyChecker.SendEventTriggerDigital(arChanged));
			Assert.True(XiLogWmrPropertyChecker.SendBasicOperatingParameters(arChanged));
			Assert.True(XiLogWmrPropertyChecker.SendFlowIndex(new[] { "MeterFlowIndex" }));
			string[] arOther = { "period2", "sitenames" };
			Assert.False(XiLogWmrPropertyChecker.SendMessageTransmitTime(arOther) || XiLogWmrPropertyChecker.SendMessageReceiveTime(arOther)
				|| XiLogWmrPropertyChecker.SendEventTriggerDigital(arOther) || XiLogWmrPropertyChecker.SendBasicOperatingParameters(arOther)
				|| XiLogWmrPropertyChecker.SendFlowIndex(null));
		}
	}
}
