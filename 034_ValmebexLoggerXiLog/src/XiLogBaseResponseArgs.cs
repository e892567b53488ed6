/*
 * Turns three kinds of logger reply into event args: the daily message time, and the 10-bit and
 * 11-bit SMS data reports. Each class implements ILoggerResponseEventArgs. ParseResponse reads the
 * reply's Parameters, fills the private fields, and throws TextLoggerException when the reply is
 * malformed. Clear puts the fields back to empty values. The two report parsers share ReportParser
 * for four things: the channel digit, the start time, invariant-culture numbers and the trailing
 * list of readings.
 */
using System;
using System.Globalization;
using DalleRex.CommonData;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog
{
	#region Handlers
	/// <summary>
	/// One handler per reply; the name and notes replies carry the text logger's
	/// StringResponseEventArgs rather than a class of their own.
	/// </summary>
	public delegate void MessageReceiveTimeResponseReceivedHandler(object sender, MessageReceiveTimeResponseEventArgs e);
	public delegate void NameResponseReceivedHandler(object sender, StringResponseEventArgs e);
	public delegate void NotesResponseReceivedHandler(object sender, StringResponseEventArgs e);
	public delegate void _10BitReportMessageResponseReceivedHandler(object sender, _10BitReportMessageResponseEventArgs e);
	public delegate void _11BitReportMessageResponseReceivedHandler(object sender, _11BitReportMessageResponseEventArgs e);
	#endregion

	/// <summary>
	/// A daily message time (MTT: when the logger sends its reports, MRT: when it looks for incoming messages):
	/// "!MRT=20:00,1" - the time of day and 1 (enabled) or 0.
	/// </summary>
	public class MessageReceiveTimeResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		//----------------------------------------------------------------
		private TimeSpan m_tsReceiveTime;
		/// <summary>
		/// Set only from the second parameter being exactly "1".
		/// </summary>
		private bool m_bEnabled;

		//----------------------------------------------------------------
		public MessageReceiveTimeResponseEventArgs() : base(null) { }
		public MessageReceiveTimeResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

		//----------------------------------------------------------------
		public TimeSpan ReceiveTime { get { return m_tsReceiveTime; } }
		public bool Enabled { get { return m_bEnabled; } }

		//----------------------------------------------------------------
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			// Parameters holds the comma-separated fields after '=', so "!MRT=20:00,1" gives
			// "20:00" and "1".
			string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
			// Both fields must be present and the time must match hours, a colon and minutes;
			// "20:00" parses to 20 h 0 min, while a missing enable flag or text such as "20.00" is
			// rejected.
			if (arParameters.Length < 2 || !TimeSpan.TryParseExact(arParameters[0], @"hh\:mm", CultureInfo.InvariantCulture, out m_tsReceiveTime))
			{
				// A malformed time throws instead of returning false, so the caller sees the site
				// and the reply text.
				throw new TextLoggerException(SiteDesc, "Incorrect message time", TextResponse);
			}
			// "0", "01" or any text other than "1" reads as disabled.
			m_bEnabled = arParameters[1] == "1";
			return true;
		}

		//----------------------------------------------------------------
		void ILoggerResponseEventArgs.Clear()
		{
			m_tsReceiveTime = TimeSpan.Zero;
			m_bEnabled = false;
		}
	}

	/// <summary>
	/// A data report the logger sends by SMS (on its daily transmit time, or asked for with RDRF/RDRP):
	/// "!R10&lt;channel&gt;=dd/MM/yy HH:mm,&lt;function&gt;,&lt;units&gt;,&lt;flow total&gt;,&lt;total units&gt;,v1,v2,..."
	/// - the time of the first 15-minute reading, the logging function and units (names or numbers of
	/// LoggingFunctionEnum and DataUnitsEnum), the day's flow total and its units, then the readings.
	/// The 10-bit report is the one of loggers that sample with 10 bits.
	/// </summary>
	public class _10BitReportMessageResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		//----------------------------------------------------------------
		public const string REPORT_DATE_FORMAT = "dd/MM/yy HH:mm";
		private DateTime m_dtStartDateTime;
		private int m_iLoggerChannel;
		private LoggingFunctionEnum m_eLoggingFunction;
		private DataUnitsEnum m_eUnits;
		private double m_dFlowTotal;
		private DataUnitsEnum m_eFlowTotalUnits;
		/// <summary>
		/// Starts as an empty array so DataValues is not null before a parse.
		/// </summary>
		private double[] m_arDataValues = new double[0];

		//----------------------------------------------------------------
		public _10BitReportMessageResponseEventArgs() : base(null) { }
		public _10BitReportMessageResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

		//----------------------------------------------------------------
		public DateTime StartDateTime { get { return m_dtStartDateTime; } set { m_dtStartDateTime = value; } }
		/// <summary>The channel, 1 for the first.</summary>
		public int LoggerChannel { get { return m_iLoggerChannel; } set { m_iLoggerChannel = value; } }
		public LoggingFunctionEnum LoggingFunction { get { return m_eLoggingFunction; } set { m_eLoggingFunction = value; } }
		public DataUnitsEnum Units { get { return m_eUnits; } set { m_eUnits = value; } }
		public double FlowTotal { get { return m_dFlowTotal; } set { m_dFlowTotal = value; } }
		public DataUnitsEnum FlowTotalUnits { get { return m_eFlowTotalUnits; } set { m_eFlowTotalUnits = value; } }
		public double[] DataValues { get { return m_arDataValues; } set { m_arDataValues = value; } }

		//----------------------------------------------------------------
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			TextLoggerResponseEventArgs objArgs = (TextLoggerResponseEventArgs)objLoggerResponseEventArgs;
			// Index 0 is the start time, 1 to 4 the function, units, flow total and total units,
			// and 5 on the readings.
			string[] arParameters = objArgs.Parameters;
			try
			{
				// The channel sits in the keyword, not in Parameters, so it is read from the whole
				// reply text; unlike the 11-bit report, no range is checked here.
				m_iLoggerChannel = ReportParser.Channel(objArgs.TextResponse);
				m_dtStartDateTime = ReportParser.Date(arParameters[0]);
				// Enum.Parse with ignoreCase accepts a name in any case or a number; a number the
				// enum does not define still parses, to that value.
				m_eLoggingFunction = (LoggingFunctionEnum)Enum.Parse(typeof(LoggingFunctionEnum), arParameters[1], true);
				m_eUnits = (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), arParameters[2], true);
				// Invariant culture reads "12.5" the same on every machine, whatever its decimal
				// separator.
				m_dFlowTotal = ReportParser.Number(arParameters[3]);
				m_eFlowTotalUnits = (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), arParameters[4], true);
				// A report that ends after the total units gives an empty array of readings.
				m_arDataValues = ReportParser.Values(arParameters, 5);
			}
			catch (Exception ex)
			{
				// Any failure (a missing field, a date in another layout, an unknown unit name) is
				// wrapped with the original exception as inner exception.
				throw new TextLoggerException(SiteDesc, "Incorrect data report", TextResponse, ex);
			}
			return true;
		}

		//----------------------------------------------------------------
		void ILoggerResponseEventArgs.Clear()
		{
			m_dtStartDateTime = DateTime.MinValue;
			m_iLoggerChannel = 0;
			m_eLoggingFunction = LoggingFunctionEnum.None;
			m_eUnits = DataUnitsEnum.Undefined;
			m_dFlowTotal = 0;
			m_eFlowTotalUnits = DataUnitsEnum.Undefined;
			m_arDataValues = new double[0];
		}
	}

	/// <summary>
	/// The data report of loggers that sample with 11 bits: as the 10-bit one ("!R11&lt;channel&gt;=..."), with the
	/// day's minimum and maximum pressure and their units after the flow total:
	/// "...,&lt;total units&gt;,&lt;min&gt;,&lt;max&gt;,&lt;min/max units&gt;,v1,v2,...". An empty minimum or maximum is not reported
	/// (Single.MinValue / Single.MaxValue).
	/// </summary>
	public class _11BitReportMessageResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		//----------------------------------------------------------------
		public enum LoggerChannelEnum
		{
			/// <summary>
			/// Report digit n maps to the member of value n - 1, so "!R113=" gives channel3.
			/// </summary>
			channel1,
			channel2,
			channel3,
			channel4
		}

		//----------------------------------------------------------------
		private DateTime m_dtStartDateTime;
		private LoggerChannelEnum m_eLoggerChannel;
		private LoggingFunctionEnum m_eLoggingFunction;
		private DataUnitsEnum m_eUnits;
		/// <summary>
		/// Single.MaxValue and Single.MinValue stand for a maximum and minimum that were not
		/// reported; Clear and the parse use the same markers.
		/// </summary>
		private float m_fPressureMax = Single.MaxValue;
		private float m_fPressureMin = Single.MinValue;
		private double m_dFlowTotal;
		private DataUnitsEnum m_eFlowTotalUnits;
		private DataUnitsEnum m_eMinMaxPressureUnits;
		private double[] m_arDataValues = new double[0];

		//----------------------------------------------------------------
		public _11BitReportMessageResponseEventArgs() : base(null) { }
		public _11BitReportMessageResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

		//----------------------------------------------------------------
		public DateTime StartDateTime { get { return m_dtStartDateTime; } set { m_dtStartDateTime = value; } }
		public LoggerChannelEnum LoggerChannel { get { return m_eLoggerChannel; } set { m_eLoggerChannel = value; } }
		public LoggingFunctionEnum LoggingFunction { get { return m_eLoggingFunction; } set { m_eLoggingFunction = value; } }
		public DataUnitsEnum Units { get { return m_eUnits; } set { m_eUnits = value; } }
		public float PressureMax { get { return m_fPressureMax; } set { m_fPressureMax = value; } }
		public float PressureMin { get { return m_fPressureMin; } set { m_fPressureMin = value; } }
		public double FlowTotal { get { return m_dFlowTotal; } set { m_dFlowTotal = value; } }
		public DataUnitsEnum FlowTotalUnits { get { return m_eFlowTotalUnits; } set { m_eFlowTotalUnits = value; } }
		public DataUnitsEnum MinMaxPressureUnits { get { return m_eMinMaxPressureUnits; } set { m_eMinMaxPressureUnits = value; } }
		public double[] DataValues { get { return m_arDataValues; } set { m_arDataValues = value; } }

		//----------------------------------------------------------------
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			TextLoggerResponseEventArgs objArgs = (TextLoggerResponseEventArgs)objLoggerResponseEventArgs;
			string[] arParameters = objArgs.Parameters;
			try
			{
				int iChannel = ReportParser.Channel(objArgs.TextResponse);
				// Only digits 1 to 4 fit the enum; any other throws, which the catch below wraps,
				// rather than casting to an undefined member.
				if (iChannel < 1 || iChannel > 4)
				{
					throw new FormatException("channel " + iChannel);
				}
				m_eLoggerChannel = (LoggerChannelEnum)(iChannel - 1);
				m_dtStartDateTime = ReportParser.Date(arParameters[0]);
				m_eLoggingFunction = (LoggingFunctionEnum)Enum.Parse(typeof(LoggingFunctionEnum), arParameters[1], true);
				m_eUnits = (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), arParameters[2], true);
				m_dFlowTotal = ReportParser.Number(arParameters[3]);
				m_eFlowTotalUnits = (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), arParameters[4], true);
				// An empty field keeps the marker; a number is parsed as a double and then
				// narrowed to float, keeping about seven significant digits.
				m_fPressureMin = arParameters[5].Length > 0 ? (float)ReportParser.Number(arParameters[5]) : Single.MinValue;
				m_fPressureMax = arParameters[6].Length > 0 ? (float)ReportParser.Number(arParameters[6]) : Single.MaxValue;
				// The units field must be a valid name or number even when both minimum and
				// maximum are empty.
				m_eMinMaxPressureUnits = (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), arParameters[7], true);
				// Readings start after the min/max units, three places later than in the 10-bit
				// report.
				m_arDataValues = ReportParser.Values(arParameters, 8);
			}
			catch (Exception ex)
			{
				throw new TextLoggerException(SiteDesc, "Incorrect data report", TextResponse, ex);
			}
			return true;
		}

		//----------------------------------------------------------------
		void ILoggerResponseEventArgs.Clear()
		{
			m_dtStartDateTime = DateTime.MinValue;
			m_eLoggerChannel = LoggerChannelEnum.channel1;
			m_eLoggingFunction = LoggingFunctionEnum.None;
			m_eUnits = DataUnitsEnum.Undefined;
			m_fPressureMax = Single.MaxValue;
			m_fPressureMin = Single.MinValue;
			m_dFlowTotal = 0;
			m_eFlowTotalUnits = DataUnitsEnum.Undefined;
			m_eMinMaxPressureUnits = DataUnitsEnum.Undefined;
			m_arDataValues = new double[0];
		}
	}

	/// <summary>
	/// The fields of the data reports.
	/// </summary>
	internal static class ReportParser
	{
		//----------------------------------------------------------------
		/// <summary>The channel digit between the keyword and '=': "!R112=..." gives 2.</summary>
		public static int Channel(string strTextResponse)
		{
			// Only the single character before the first '=' is taken. With no '=', IndexOf gives
			// -1 and Substring throws; a letter there fails int.Parse. Both cases end in the
			// callers' catch.
			int iEquals = strTextResponse.IndexOf('=');
			return int.Parse(strTextResponse.Substring(iEquals - 1, 1), CultureInfo.InvariantCulture);
		}

		//----------------------------------------------------------------
		public static DateTime Date(string strDate)
		{
			// The layout is exact: day first, a two-digit year, and a 24-hour time without
			// seconds.
			return DateTime.ParseExact(strDate, _10BitReportMessageResponseEventArgs.REPORT_DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		//----------------------------------------------------------------
		public static double Number(string strNumber)
		{
			// NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding white
			// space, but not thousands separators.
			return double.Parse(strNumber, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		//----------------------------------------------------------------
		public static double[] Values(string[] arParameters, int iFirst)
		{
			// Math.Max keeps the size from going negative when the reply has fewer fields than
			// iFirst; 7 parameters with iFirst 5 give 2 readings, from indexes 5 and 6.
			double[] arValues = new double[Math.Max(arParameters.Length - iFirst, 0)];
			for (int i = 0; i < arValues.Length; i++)
			{
				// One empty or unreadable reading throws, so the whole report is rejected rather
				// than partly filled.
				arValues[i] = Number(arParameters[iFirst + i]);
			}
			return arValues;
		}
	}
}
