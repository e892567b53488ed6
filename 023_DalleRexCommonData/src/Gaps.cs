using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The gaps in the readings of one logging function: periods in time order, each from the first missing reading
	/// to the next reading that is there (end not included). Periods that meet or overlap are joined.
	/// </summary>
	public class Gaps
	{
		//----------------------------------------------------------------
		private string m_sLoggingFunctionName;
		private TimeSpan m_tsLoggingInterval;
		private LoggingFunctionType m_objType;
		private List<DateRange> m_objGapPeriods = new List<DateRange>();

		//----------------------------------------------------------------
		public Gaps(LoggingFunction a_objLoggingFunction)
			: this(a_objLoggingFunction.FullDescription, a_objLoggingFunction.DataInterval, a_objLoggingFunction.Type)
		{
		}

		//----------------------------------------------------------------
		/// <param name="a_sLoggingFunctionName">the logging function's full description (its description within its site)</param>
		public Gaps(string a_sLoggingFunctionName, TimeSpan a_tsLoggingInterval, LoggingFunctionType a_objType)
		{
			m_sLoggingFunctionName = a_sLoggingFunctionName;
			m_tsLoggingInterval = a_tsLoggingInterval;
			m_objType = a_objType;
		}

		//----------------------------------------------------------------
		/// <summary>The full description of the logging function (its description within its site).</summary>
		public string LoggingFunctionName
		{
			get { return m_sLoggingFunctionName; }
		}

		//----------------------------------------------------------------
		public TimeSpan LoggingInterval
		{
			get { return m_tsLoggingInterval; }
		}

		//----------------------------------------------------------------
		public LoggingFunctionType Type
		{
			get { return m_objType; }
		}

		//----------------------------------------------------------------
		public List<DateRange> GapPeriods
		{
			get { return m_objGapPeriods; }
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The logger channel of the logging function: the number that ends its name, as loggers name their series
		/// "function channel" (for example "1" for "Pressure 1").
		/// </summary>
		public string Channel
		{
			get { return m_sLoggingFunctionName.Substring(m_sLoggingFunctionName.LastIndexOf(' ') + 1); }
		}

		//----------------------------------------------------------------
		/// <summary>The days on which the gaps lie, each once, in time order.</summary>
		public IEnumerable<DateTime> GapDates
		{
			get
			{
				List<DateTime> objDates = new List<DateTime>();
				foreach (DateRange objPeriod in m_objGapPeriods)
				{
					for (DateTime dtDay = objPeriod.m_Start.Date; dtDay < objPeriod.m_End; dtDay = dtDay.AddDays(1))
					{
						if (!objDates.Contains(dtDay))
						{
							objDates.Add(dtDay);
						}
					}
				}
				return objDates;
			}
		}

		//----------------------------------------------------------------
		/// <summary>Adds the gap of the length from the start (one missing reading when the length is the interval).</summary>
		public void AddGap(DateTime a_dtStart, TimeSpan a_tsLength)
		{
			AddGap(a_dtStart, a_dtStart + a_tsLength);
		}

		//----------------------------------------------------------------
		/// <summary>Adds the gap from the start to the end, joining it with the periods it meets.</summary>
		public void AddGap(DateTime a_dtStart, DateTime a_dtEnd)
		{
			DateRange objGap = new DateRange(a_dtStart, a_dtEnd);
			int nIndex = 0;
			while (nIndex < m_objGapPeriods.Count)
			{
				DateRange objPeriod = m_objGapPeriods[nIndex];
				if (objPeriod.m_Start <= objGap.m_End && objGap.m_Start <= objPeriod.m_End)
				{
					objGap = new DateRange(objPeriod.m_Start < objGap.m_Start ? objPeriod.m_Start : objGap.m_Start, objPeriod.m_End > objGap.m_End ? objPeriod.m_End : objGap.m_End);
					m_objGapPeriods.RemoveAt(nIndex);
				}
				else if (objPeriod.m_Start > objGap.m_End)
				{
					break;
				}
				else
				{
					nIndex++;
				}
			}
			m_objGapPeriods.Insert(nIndex, objGap);
		}

		//----------------------------------------------------------------
		/// <summary>The gaps of the same logging function cut to the range; those outside it are left out.</summary>
		public Gaps GetGapsInScope(DateRange a_objScope)
		{
			Gaps objGaps = new Gaps(m_sLoggingFunctionName, m_tsLoggingInterval, m_objType);
			foreach (DateRange objPeriod in m_objGapPeriods)
			{
				DateRange objPart = objPeriod.Smallest(a_objScope);
				if (objPart.m_End > objPart.m_Start)
				{
					objGaps.m_objGapPeriods.Add(objPart);
				}
			}
			return objGaps;
		}

		//----------------------------------------------------------------
		/// <summary>True when these are the gaps of the logging function of that full description.</summary>
		public bool LogFunctionEquals(string a_sFullDescription)
		{
			return string.Equals(m_sLoggingFunctionName, a_sFullDescription, StringComparison.OrdinalIgnoreCase);
		}

		//----------------------------------------------------------------
		public bool LogFunctionEquals(Gaps a_objOther)
		{
			return LogFunctionEquals(a_objOther.m_sLoggingFunctionName);
		}
	}
}
