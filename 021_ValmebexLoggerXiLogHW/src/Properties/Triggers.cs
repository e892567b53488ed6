using System;
using System.Globalization;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	/// <summary>
	/// One channel's alarm triggers (daily or windowed events): high and low thresholds, whether each raises an
	/// alarm and an alarm-clear message, the deadband and the debounce time. The logger and the XML keep them as
	/// "highOn,high,lowOn,low,alarmHigh,alarmLow,deadband,debounce,clearHigh,clearLow", e.g.
	/// "1,4.5,1,0.8,1,0,0.1,30,1,0" (flags 1/0, numbers with '.').
	/// </summary>
	public class Triggers
	{
		public bool HighEnabled;
		public bool LowEnabled;
		public bool SendAlarmHigh;
		public bool SendAlarmLow;
		public bool SendAlarmClearHigh;
		public bool SendAlarmClearLow;
		public float HighThreshold;
		public float LowThreshold;
		public float Deadband;
		/// <summary>Seconds a threshold must be crossed before the alarm is raised.</summary>
		public short Debounce;

		private bool m_bDirty;

		/// <summary>Set when the triggers are to be downloaded to the logger.</summary>
		public bool IsDirty
		{
			get { return m_bDirty; }
			set { m_bDirty = value; }
		}

		/// <summary>Reads the triggers from their text; an empty text gives the defaults (all off, zero). Leaves them clean.</summary>
		public void Parse(string text)
		{
			string[] arFields = (text ?? "").Split(',');
			HighEnabled = GetFlag(arFields, 0);
			HighThreshold = GetFloat(arFields, 1);
			LowEnabled = GetFlag(arFields, 2);
			LowThreshold = GetFloat(arFields, 3);
			SendAlarmHigh = GetFlag(arFields, 4);
			SendAlarmLow = GetFlag(arFields, 5);
			Deadband = GetFloat(arFields, 6);
			Debounce = (short)GetFloat(arFields, 7);
			SendAlarmClearHigh = GetFlag(arFields, 8);
			SendAlarmClearLow = GetFlag(arFields, 9);
			m_bDirty = false;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
				HighEnabled ? 1 : 0, HighThreshold, LowEnabled ? 1 : 0, LowThreshold,
				SendAlarmHigh ? 1 : 0, SendAlarmLow ? 1 : 0, Deadband, Debounce,
				SendAlarmClearHigh ? 1 : 0, SendAlarmClearLow ? 1 : 0);
		}

		/// <summary>Takes the other triggers' settings; they are then to be downloaded.</summary>
		public void Copy(Triggers rhs)
		{
			Parse(rhs.ToString());
			m_bDirty = true;
		}

		private static bool GetFlag(string[] arFields, int i)
		{
			return i < arFields.Length && arFields[i].Trim() == "1";
		}

		private static float GetFloat(string[] arFields, int i)
		{
			if (i >= arFields.Length || arFields[i].Trim().Length == 0)
			{
				return 0f;
			}
			return float.Parse(arFields[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
