// Stand-in for a PrimeProbe insertion flow probe (PrimeProbe 2) on its serial line (9600 8N1): the text protocol
// "#CMD[=value]" CR in, "!CMD=..." or "ERR:n" CR LF out (the driver: 036 PrimeProbe2Logger). It keeps its own
// totalisers (m3, following the flow), alarms, velocity and flow, pipe diameter, flow units, full scale, energy
// saving and software version, and answers from them. It measures at each command, with energy saving on only
// every 10 s; it sleeps
// after 30 s without commands and ignores commands until woken with "##".
//   socat pty,raw,echo=0,link=/tmp/probe/pc pty,raw,echo=0,link=/tmp/probe/probe &
//   DALLEREX_COM4=/tmp/probe/pc ...   mono DeviceSimulator.exe PrimeProbe2 /tmp/probe/probe [--sw 4.1] [--units 25] [--velocity 1.2] [--step 0.1] [--alarms 1]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DeviceSimulator
{
	public class PrimeProbe2 : TextDevice, ISimulatedDevice
	{
		//----------------------------------------------------------------
		public const int ErrNotSupported = 1;
		public const int ErrBadParameter = 2;
		public const int AlarmEmptyPipe = 0x01, AlarmOverFullScale = 0x02, AlarmReverseFlow = 0x04, AlarmLowBattery = 0x08, AlarmSensorFault = 0x10;
		private const int cnMetresPerSecond = 37;
		private static readonly CultureInfo s_Inv = CultureInfo.InvariantCulture;

		/// <summary>The flow units the probe can be set to: FlowUnit.Units number, name, how many of them make 1 l/s.</summary>
		private static readonly Dictionary<int, KeyValuePair<string, double>> s_Units = new Dictionary<int, KeyValuePair<string, double>> {
			{ 10, new KeyValuePair<string, double>("l/m", 60) },
			{ 11, new KeyValuePair<string, double>("l/s", 1) },
			{ 25, new KeyValuePair<string, double>("m3/h", 3.6) },
			{ 27, new KeyValuePair<string, double>("m3/s", 0.001) }
		};

		//----------------------------------------------------------------
		public string Model = "PrimeProbe 2";
		public double SoftwareVersion = 4.1;
		public string SerialNumber = "PP2-004711";
		public bool EnergySaving = true;
		/// <summary>Inner diameter of the pipe (mm); 0: the probe reports the velocity (m/s) as its flow rate.</summary>
		public int PipeDiameter = 150;
		/// <summary>FlowUnit.Units number of the flow units (one of s_Units); while the pipe diameter is 0 the probe reports 37, m/s.</summary>
		public int FlowUnits = 11;
		public double FullScaleLitresPerSecond = 50;
		/// <summary>The full scale while the probe reports the velocity (pipe diameter 0), m/s.</summary>
		public double FullScaleVelocity = 5;
		/// <summary>The velocity of the water (m/s) the next measurement sees; negative for reverse flow.</summary>
		public double Velocity = 1.2;
		/// <summary>How much the velocity changes after each measurement (m/s).</summary>
		public double VelocityStep;
		/// <summary>Alarms raised by the probe's own checks (empty pipe, low battery, sensor fault); the flow alarms are added from the flow.</summary>
		public int Alarms;
		/// <summary>Totalisers in m3: positive, partial positive, partial negative, negative.</summary>
		public double Total = 1234.5, PartialTotal = 234.5, PartialNegativeTotal = 1.25, NegativeTotal = 12.75;
		public TimeSpan MeasureInterval = TimeSpan.FromSeconds(10);

		private double m_MeasuredVelocity;
		private DateTime m_LastMeasured = DateTime.MinValue;
		private DateTime m_LastTotalised = DateTime.Now;

		#region Measuring
		/// <summary>The flow (l/s) at a velocity through the pipe.</summary>
		public double FlowLitresPerSecond(double velocity)
		{
			double d = PipeDiameter / 1000.0;
			return velocity * Math.PI * d * d / 4 * 1000;
		}

		/// <summary>Takes a new measurement, unless energy saving holds the last one for MeasureInterval.</summary>
		private void Measure(DateTime now)
		{
			if (EnergySaving && now - m_LastMeasured < MeasureInterval)
				return;
			m_MeasuredVelocity = Velocity;
			m_LastMeasured = now;
			Velocity += VelocityStep;
		}

		/// <summary>Adds the flow since the last time to the totalisers.</summary>
		private void Totalise(DateTime now)
		{
			double m3 = FlowLitresPerSecond(m_MeasuredVelocity) * (now - m_LastTotalised).TotalSeconds / 1000;
			m_LastTotalised = now;
			if (m3 >= 0) {
				Total += m3;
				PartialTotal += m3;
			} else {
				NegativeTotal -= m3;
				PartialNegativeTotal -= m3;
			}
		}

		/// <summary>The flow rate the probe reports: in its flow units, or the velocity (m/s) while the pipe diameter is 0.</summary>
		public string FlowRate()
		{
			if (PipeDiameter == 0)
				return Value(m_MeasuredVelocity) + ",m/s";
			KeyValuePair<string, double> unit = s_Units[FlowUnits];
			return Value(FlowLitresPerSecond(m_MeasuredVelocity) * unit.Value) + "," + unit.Key;
		}

		public int AlarmBits()
		{
			int bits = Alarms;
			if (PipeDiameter == 0 ? Math.Abs(m_MeasuredVelocity) > FullScaleVelocity : Math.Abs(FlowLitresPerSecond(m_MeasuredVelocity)) > FullScaleLitresPerSecond) bits |= AlarmOverFullScale;
			if (m_MeasuredVelocity < 0) bits |= AlarmReverseFlow;
			return bits;
		}

		private static string Value(double v)
		{
			return v.ToString("0.000", s_Inv);
		}
		#endregion

		#region Serving the port
		public void Run(string a_sPortPath, string[] a_sOptions)
		{
			for (int i = 0; i + 1 < a_sOptions.Length; i += 2) {
				string value = a_sOptions[i + 1];
				switch (a_sOptions[i]) {
					case "--sw": SoftwareVersion = double.Parse(value, s_Inv); break;
					case "--units": FlowUnits = int.Parse(value, s_Inv); break;
					case "--velocity": Velocity = double.Parse(value, s_Inv); break;
					case "--step": VelocityStep = double.Parse(value, s_Inv); break;
					case "--alarms": Alarms = int.Parse(value, s_Inv); break;
				}
			}
			Log = Console.WriteLine;
			using (PtyPort port = new PtyPort(a_sPortPath)) {
				Serve(port.Input, port.Output);
			}
		}

		#endregion

		#region Commands
		/// <summary>The reply to one command (without '#').</summary>
		public override string Command(string cmd)
		{
			int eq = cmd.IndexOf('=');
			string key = eq < 0 ? cmd : cmd.Substring(0, eq);
			string value = eq < 0 ? null : cmd.Substring(eq + 1);
			DateTime now = DateTime.Now;
			Totalise(now);
			Measure(now);
			switch (key) {
				case "LI":
					return string.Format(s_Inv, "!LI=\"{0}\",{1},1.0,0,\"{2}\"", Model, SoftwareVersion, SerialNumber);
				case "ES":
					if (value != null) {
						if (value != "0" && value != "1") return Err(ErrBadParameter);
						EnergySaving = value == "1";
					}
					return "!ES=" + (EnergySaving ? 1 : 0);
				case "PD": {
					int d;
					if (value != null) {
						if (!int.TryParse(value, NumberStyles.None, s_Inv, out d) || d > 5000) return Err(ErrBadParameter);
						PipeDiameter = d;
					}
					return "!PD=" + PipeDiameter.ToString(s_Inv);
				}
				case "FU":
					if (value != null) return Err(ErrNotSupported);
					return "!FU=" + (PipeDiameter == 0 ? cnMetresPerSecond : FlowUnits).ToString(s_Inv);
				case "FS1": {
					if (PipeDiameter == 0)
						return "!FS1=" + Value(FullScaleVelocity) + ",m/s";
					KeyValuePair<string, double> unit = s_Units[FlowUnits];
					return "!FS1=" + Value(FullScaleLitresPerSecond * unit.Value) + "," + unit.Key;
				}
				case "FR":
					return "!FR=" + FlowRate();
				case "AL":
					return "!AL=" + AlarmBits().ToString(s_Inv);
				case "VT": return "!VT=" + Value(Total) + ",m3";
				case "VPT": return "!VPT=" + Value(PartialTotal) + ",m3";
				case "VPNT": return "!VPNT=" + Value(PartialNegativeTotal) + ",m3";
				case "VNT": return "!VNT=" + Value(NegativeTotal) + ",m3";
				default:
					return Err(ErrNotSupported);
			}
		}

		private static string Err(int code)
		{
			return "ERR:" + code;
		}
		#endregion
	}
}
