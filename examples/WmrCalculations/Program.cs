// Works out a WMR channel's settings from values given on the command line: the FCAL from the flow rate multiplier
// (FRM) in its pulse-rate units, the PIR from the FCAL in the channel's volume units and the FRM back from the FCAL;
// sets flash fire on or off for a sensor type and reads it back; and tells which configuration blocks a list of
// changed property names makes the logger be sent (names of channel A or B written A:name or B:name).
//   WmrCalculations.exe <FRM> <rate units> <volume units> <sensor type> <flash fire 0|1> [changed property ...]
using System;
using System.Collections.Generic;
using DalleRex.CommonData;
using Valmebex.Logger.XiLog.Wmr.DB;

namespace WmrCalculations
{
	public static class Program
	{
		public static int Main(string[] a_sArgs)
		{
			float fltFRM;
			DataUnitsEnum enRateUnits, enVolumeUnits;
			WmrSensorType.SensorEnum enSensor;
			if (a_sArgs.Length < 5 || !float.TryParse(a_sArgs[0], out fltFRM) || !Enum.TryParse(a_sArgs[1], true, out enRateUnits)
				|| !Enum.TryParse(a_sArgs[2], true, out enVolumeUnits) || !Enum.TryParse(a_sArgs[3], true, out enSensor))
			{
				Console.Error.WriteLine("usage: WmrCalculations <FRM> <rate units, e.g. PulsesPerMinute> <volume units, e.g. Litres> <sensor type: {0}> <flash fire 0|1> [changed property ...]",
					string.Join(", ", Enum.GetNames(typeof(WmrSensorType.SensorEnum))));
				return 2;
			}

			double dblFCal = XiLogWmrCalculations.GetFCal(fltFRM, enRateUnits);
			Console.WriteLine("FCAL {0}", dblFCal);
			Console.WriteLine("PIR  {0}", XiLogWmrCalculations.CalculatePIRvalue(enVolumeUnits, (float)dblFCal));
			Console.WriteLine("FRM  {0} (back from the FCAL)", XiLogWmrCalculations.CalculateFRMvalue(enRateUnits, dblFCal));

			XiLogWMRLoggerConfig objConfig = new XiLogWMRLoggerConfig();
			objConfig.SensorType = (int)enSensor;
			XiLogWmrCalculations.SetFlashFire(ref objConfig, a_sArgs[4] == "1");
			int iFlashFireA = ((XiLogWMRChannelConfig)objConfig.Channels[0]).FlashFire;
			int iFlashFireB = ((XiLogWMRChannelConfig)objConfig.Channels[1]).FlashFire;
			Console.WriteLine("{0}: flash fire channel A {1}, channel B {2}, flash fire {3}", new WmrSensorType(enSensor).Description,
				iFlashFireA, iFlashFireB, XiLogWmrCalculations.GetFlashFire(enSensor, iFlashFireA, iFlashFireB) ? "on" : "off");

			List<string> objModule = new List<string>(), objChannelA = new List<string>(), objChannelB = new List<string>();
			for (int i = 5; i < a_sArgs.Length; i++)
			{
				if (a_sArgs[i].StartsWith("A:", StringComparison.OrdinalIgnoreCase))
				{
					objChannelA.Add(a_sArgs[i].Substring(2));
				}
				else if (a_sArgs[i].StartsWith("B:", StringComparison.OrdinalIgnoreCase))
				{
					objChannelB.Add(a_sArgs[i].Substring(2));
				}
				else
				{
					objModule.Add(a_sArgs[i]);
				}
			}
			string[] arModule = objModule.ToArray();
			Console.WriteLine("to send:");
			Console.WriteLine("  channel configuration      {0}", XiLogWmrPropertyChecker.SendChannelConfigurationDigital(arModule, objChannelA.ToArray(), objChannelB.ToArray()));
			Console.WriteLine("  message transmit time      {0}", XiLogWmrPropertyChecker.SendMessageTransmitTime(arModule));
			Console.WriteLine("  message receive time       {0}", XiLogWmrPropertyChecker.SendMessageReceiveTime(arModule));
			Console.WriteLine("  event triggers             {0}", XiLogWmrPropertyChecker.SendEventTriggerDigital(arModule));
			Console.WriteLine("  flow index, channel A      {0}", XiLogWmrPropertyChecker.SendFlowIndex(objChannelA.ToArray()));
			Console.WriteLine("  flow index, channel B      {0}", XiLogWmrPropertyChecker.SendFlowIndex(objChannelB.ToArray()));
			Console.WriteLine("  basic operating parameters {0}", XiLogWmrPropertyChecker.SendBasicOperatingParameters(arModule));
			return 0;
		}
	}
}
