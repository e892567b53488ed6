using System;
using System.Collections.Generic;
using System.Globalization;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.PrimeProbe2
{
	/// <summary>
	/// A measured value and its units: "!FR=2.500,l/s" (flow rate) or "!VT=1234.567,m3" (a totaliser).
	/// </summary>
	public class FlowRateEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		//----------------------------------------------------------------
		private double m_dCurrentValue;
		/// <summary>The probe's units of the value as it names them ("l/s", "m3").</summary>
		private string m_strUnits = "";

		//----------------------------------------------------------------
		public FlowRateEventArgs() : base(null) { }
		public FlowRateEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

		//----------------------------------------------------------------
		/// <summary>The value in the probe's own units.</summary>
		public double CurrentValue
		{
			get { return m_dCurrentValue; }
		}

		//----------------------------------------------------------------
		/// <summary>"1234.567 m3".</summary>
		public override string ToString()
		{
			return (m_dCurrentValue.ToString("F3") + " " + m_strUnits).Trim();
		}

		//----------------------------------------------------------------
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
			if (arParameters.Length < 1 || !double.TryParse(arParameters[0], NumberStyles.Float, CultureInfo.InvariantCulture, out m_dCurrentValue))
			{
				throw new TextLoggerException(SiteDesc, "Incorrect value", TextResponse);
			}
			m_strUnits = arParameters.Length > 1 ? arParameters[1] : "";
			return true;
		}

		//----------------------------------------------------------------
		void ILoggerResponseEventArgs.Clear()
		{
			m_dCurrentValue = 0;
			m_strUnits = "";
		}
	}

	/// <summary>
	/// The probe's alarms: "!AL=5", one bit for each alarm that is active (0: none).
	/// </summary>
	public class AlarmEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		//----------------------------------------------------------------
		/// <summary>The alarm of each bit, from bit 0.</summary>
		public static readonly string[] AlarmNames = new string[]
		{
			"Empty pipe",
			"Flow rate over full scale",
			"Reverse flow",
			"Low battery",
			"Sensor fault"
		};

		//----------------------------------------------------------------
		private int m_iAlarmBits;
		private List<string> m_objAlarms = new List<string>();

		//----------------------------------------------------------------
		public AlarmEventArgs() : base(null) { }
		public AlarmEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

		//----------------------------------------------------------------
		/// <summary>The names of the active alarms, in bit order; empty when none is active.</summary>
		public List<string> Alarms
		{
			get { return m_objAlarms; }
		}

		//----------------------------------------------------------------
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
			if (arParameters.Length < 1 || !int.TryParse(arParameters[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out m_iAlarmBits) || m_iAlarmBits < 0)
			{
				throw new TextLoggerException(SiteDesc, "Incorrect alarm status", TextResponse);
			}
			m_objAlarms = new List<string>();
			for (int iBit = 0; iBit < 31; iBit++)
			{
				if ((m_iAlarmBits & (1 << iBit)) != 0)
				{
					m_objAlarms.Add(iBit < AlarmNames.Length ? AlarmNames[iBit] : "Alarm " + iBit);
				}
			}
			return true;
		}

		//----------------------------------------------------------------
		void ILoggerResponseEventArgs.Clear()
		{
			m_iAlarmBits = 0;
			m_objAlarms = new List<string>();
		}
	}

	/// <summary>
	/// A whole number setting: "!PD=150".
	/// </summary>
	public class IntegerResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		//----------------------------------------------------------------
		private int m_iValue;

		//----------------------------------------------------------------
		public IntegerResponseEventArgs() : base(null) { }
		public IntegerResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

		//----------------------------------------------------------------
		public int Value
		{
			get { return m_iValue; }
		}

		//----------------------------------------------------------------
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
			if (arParameters.Length < 1 || !int.TryParse(arParameters[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out m_iValue))
			{
				throw new TextLoggerException(SiteDesc, "Incorrect whole number", TextResponse);
			}
			return true;
		}

		//----------------------------------------------------------------
		void ILoggerResponseEventArgs.Clear()
		{
			m_iValue = 0;
		}
	}

	/// <summary>
	/// The probe's model and the major number of its software version, from its logger information ("!LI=").
	/// </summary>
	public class ModelAndSoftwareVersion
	{
		//----------------------------------------------------------------
		private string m_strModel;
		private int m_iVersion;

		//----------------------------------------------------------------
		/// <param name="strModel">the model, e.g. "PrimeProbe 2"</param>
		/// <param name="dSoftwareVersion">the software version, e.g. 4.1 (major version 4)</param>
		public ModelAndSoftwareVersion(string strModel, double dSoftwareVersion)
		{
			m_strModel = strModel;
			m_iVersion = (int)Math.Floor(dSoftwareVersion);
		}

		//----------------------------------------------------------------
		public string Model
		{
			get { return m_strModel; }
		}

		//----------------------------------------------------------------
		/// <summary>The major software version.</summary>
		public int Version
		{
			get { return m_iVersion; }
		}
	}
}
