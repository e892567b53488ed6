using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The gaps in the readings of one logging function: the periods with no readings, and the days they touch
	/// (the days a logger is asked to send again).
	/// </summary>
	public class Gaps
	{
		//----------------------------------------------------------------
		private string m_sLoggingFunctionName;
		private LoggingFunctionType m_objType;
		private List<DateRange> m_objGapPeriods = new List<DateRange>();

		//----------------------------------------------------------------
		public Gaps(LoggingFunction a_objLoggingFunction)
		{
			m_sLoggingFunctionName = a_objLoggingFunction.Name;
			m_objType = a_objLoggingFunction.Type;
		}

		//----------------------------------------------------------------
		public LoggingFunctionType Type
		{
			get { return m_objType; }
		}

		//----------------------------------------------------------------
		/// <summary>The logger channel of the function: the number that ends its name ("Flow 2" gives "2").</summary>
		public string Channel
		{
			get
			{
				string sName = m_sLoggingFunctionName.Trim();
				return sName.Substring(sName.LastIndexOf(' ') + 1);
			}
		}

		//----------------------------------------------------------------
		/// <summary>Adds the period from start to end (end not included) as a gap.</summary>
		public void AddGap(DateTime a_dtStart, DateTime a_dtEnd)
		{
			m_objGapPeriods.Add(new DateRange(a_dtStart, a_dtEnd));
		}

		//----------------------------------------------------------------
		/// <summary>Each day that a gap touches, once, in order.</summary>
		public IEnumerable<DateTime> GapDates
		{
			get
			{
				SortedDictionary<DateTime, bool> objDays = new SortedDictionary<DateTime, bool>();
				foreach (DateRange objGap in m_objGapPeriods)
				{
					for (DateTime dtDay = objGap.m_Start.Date; dtDay < objGap.m_End; dtDay = dtDay.AddDays(1))
					{
						objDays[dtDay] = true;
					}
				}
				return objDays.Keys;
			}
		}
	}
}
