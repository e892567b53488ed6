/*
 * Holds a pair of times, with a single shared empty range, fixed earliest and latest dates, a test
 * for whether a time falls inside, intersection, comparison by value and text forms. Smallest
 * gives None when the ranges do not meet, and otherwise the part they share.
 */
using System;

namespace DalleRex.CommonData
{
	/// <summary>
	/// A period from m_Start to m_End.
	/// </summary>
	[Serializable]
	public class DateRange
	{
		//----------------------------------------------------------------
		public DateTime m_Start;
		public DateTime m_End;
		/// <summary>
		/// Starts and ends at DateTime.MinValue; None hands out this one object every time, so
		/// callers can test for it by reference.
		/// </summary>
		private static readonly DateRange m_objNone = new DateRange(DateTime.MinValue, DateTime.MinValue);

		//----------------------------------------------------------------
		public DateRange(DateTime a_dtStart, DateTime a_dtEnd)
		{
			m_Start = a_dtStart;
			m_End = a_dtEnd;
		}

		//----------------------------------------------------------------
		/// <summary>The empty range: one instance, compared by reference.</summary>
		public static DateRange None()
		{
			return m_objNone;
		}

		//----------------------------------------------------------------
		/// <summary>The earliest date the program handles (as a date picker can show it).</summary>
		public static DateTime GetMinDateTime()
		{
			return new DateTime(1900, 1, 1);
		}

		//----------------------------------------------------------------
		public static DateTime GetMaxDateTime()
		{
			return new DateTime(9998, 12, 31);
		}

		//----------------------------------------------------------------
		public bool Includes(DateTime a_dtTime)
		{
			// Both ends count as inside, so a range whose start equals its end still includes that
			// one instant.
			return a_dtTime >= m_Start && a_dtTime <= m_End;
		}

		//----------------------------------------------------------------
		/// <summary>The part of both ranges; None when they do not meet.</summary>
		public DateRange Smallest(DateRange a_objOther)
		{
			DateTime dtStart = m_Start > a_objOther.m_Start ? m_Start : a_objOther.m_Start;
			DateTime dtEnd = m_End < a_objOther.m_End ? m_End : a_objOther.m_End;
			// For example, 08:00–12:00 and 10:00–14:00 give 10:00–12:00. Ranges that only touch at
			// 12:00 give a zero-length 12:00–12:00 rather than None, because the start is not
			// after the end.
			return dtStart > dtEnd ? None() : new DateRange(dtStart, dtEnd);
		}

		//----------------------------------------------------------------
		public bool isEqualTo(DateRange a_objOther)
		{
			// Compares the two times by value, not by reference; a null argument gives false.
			return a_objOther != null && m_Start == a_objOther.m_Start && m_End == a_objOther.m_End;
		}

		//----------------------------------------------------------------
		public string StartString
		{
			get { return m_Start.ToString("g"); }
		}

		//----------------------------------------------------------------
		public override string ToString()
		{
			// The "g" format is the short date plus short time of the current culture, so the text
			// varies by culture.
			return m_Start.ToString("g") + " - " + m_End.ToString("g");
		}
	}
}
