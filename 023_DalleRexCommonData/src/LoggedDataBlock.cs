/*
 * Holds evenly spaced readings with no stored times: the time of index i is DataStart plus i times
 * the owner's DataInterval. The owner must therefore be set before GetTime, DataFinish,
 * IndexAtOrAfter or any cut is used. Assigning DataReadings recomputes the value and gap flags,
 * but changing the list in place does not. GetDataFrom and GetDataUpto turn a time into an index,
 * then copy that slice through Clone, keeping the fill flags in step with the readings.
 */
using System;
using System.Collections;

namespace DalleRex.CommonData
{
	/// <summary>
	/// One run of readings of a logging function, one every DataInterval of its owner from DataStart.
	/// </summary>
	[Serializable]
	public class LoggedDataBlock
	{
		//----------------------------------------------------------------
		protected LoggingFunction m_objOwnerLoggingFunction;
		private DateTime m_dtDataStart;
		private ArrayList m_objDataReadings = new ArrayList();
		/// <summary>
		/// Set only by the DataReadings setter: true when at least one reading is not NO_VALUE.
		/// </summary>
		public bool m_bHasValues;
		/// <summary>
		/// Set only by the DataReadings setter: true when at least one reading is NO_VALUE.
		/// </summary>
		public bool m_bHasGaps;
		/// <summary>Which readings were filled in; empty when none was.</summary>
		public bool[] m_bFilled = new bool[0];

		//----------------------------------------------------------------
		public LoggedDataBlock()
		{
		}

		//----------------------------------------------------------------
		public LoggedDataBlock(LoggingFunction a_objOwner)
		{
			m_objOwnerLoggingFunction = a_objOwner;
		}

		//----------------------------------------------------------------
		public LoggingFunction Owner
		{
			get { return m_objOwnerLoggingFunction; }
			set { m_objOwnerLoggingFunction = value; }
		}

		//----------------------------------------------------------------
		public DateTime DataStart
		{
			get { return m_dtDataStart; }
			set { m_dtDataStart = value; }
		}

		//----------------------------------------------------------------
		/// <summary>The time of the last reading.</summary>
		public DateTime DataFinish
		{
			// For example, a start of 00:00, a 15-minute interval and 4 readings give 00:45; an
			// empty block gives DataStart.
			get { return m_objDataReadings.Count == 0 ? m_dtDataStart : GetTime(m_objDataReadings.Count - 1); }
		}

		//----------------------------------------------------------------
		/// <summary>The readings (boxed doubles; LoggingFunction.NO_VALUE where there is none).</summary>
		public ArrayList DataReadings
		{
			get { return m_objDataReadings; }
			set
			{
				m_objDataReadings = value;
				m_bHasValues = false;
				m_bHasGaps = false;
				foreach (object objValue in m_objDataReadings)
				{
					// Each boxed element is turned back into a double before the NO_VALUE test.
					if (LoggingFunction.IsNoValueReading(Convert.ToDouble(objValue)))
					{
						m_bHasGaps = true;
					}
					else
					{
						m_bHasValues = true;
					}
				}
			}
		}

		//----------------------------------------------------------------
		public DateTime GetTime(int a_nIndex)
		{
			return m_dtDataStart + TimeSpan.FromTicks(m_objOwnerLoggingFunction.DataInterval.Ticks * a_nIndex);
		}

		//----------------------------------------------------------------
		public double GetReading(int a_nIndex)
		{
			return Convert.ToDouble(m_objDataReadings[a_nIndex]);
		}

		//----------------------------------------------------------------
		/// <summary>The index of the first reading at or after the time (Count when there is none).</summary>
		public int IndexAtOrAfter(DateTime a_dtTime)
		{
			if (a_dtTime <= m_dtDataStart)
			{
				return 0;
			}
			long lInterval = m_objOwnerLoggingFunction.DataInterval.Ticks;
			// Rounds up to the next whole interval. With a start of 00:00 and a 15-minute
			// interval, 00:20 gives index 2 (00:30), while 00:30 gives exactly 2.
			long lIndex = ((a_dtTime - m_dtDataStart).Ticks + lInterval - 1) / lInterval;
			// Limited to Count, so a time after the last reading gives Count.
			return (int)Math.Min(lIndex, m_objDataReadings.Count);
		}

		//----------------------------------------------------------------
		public LoggedDataBlock Clone(LoggingFunction a_objNewOwner)
		{
			// MemberwiseClone copies only references, so the reading list and fill array below are
			// replaced to keep the copy's edits off the original.
			LoggedDataBlock objClone = (LoggedDataBlock)MemberwiseClone();
			objClone.m_objOwnerLoggingFunction = a_objNewOwner;
			objClone.m_objDataReadings = new ArrayList(m_objDataReadings);
			objClone.m_bFilled = (bool[])m_bFilled.Clone();
			return objClone;
		}

		//----------------------------------------------------------------
		/// <summary>A copy holding the readings at or after the time.</summary>
		public LoggedDataBlock GetDataFrom(DateTime a_dtTime)
		{
			int nFirst = IndexAtOrAfter(a_dtTime);
			return GetRange(nFirst, m_objDataReadings.Count - nFirst);
		}

		//----------------------------------------------------------------
		/// <summary>A copy holding the readings at or before the time.</summary>
		public LoggedDataBlock GetDataUpto(DateTime a_dtTime)
		{
			int nCount = IndexAtOrAfter(a_dtTime);
			// Also takes in a reading that falls exactly on the time. With 15-minute readings from
			// 00:00, 00:30 gives a count of 3, and 00:20 gives 2.
			if (nCount < m_objDataReadings.Count && GetTime(nCount) == a_dtTime)
			{
				nCount++;
			}
			return GetRange(0, nCount);
		}

		//----------------------------------------------------------------
		private LoggedDataBlock GetRange(int a_nFirst, int a_nCount)
		{
			LoggedDataBlock objCopy = Clone(m_objOwnerLoggingFunction);
			// Taken from this block's start, so the copy's first reading keeps its own time.
			objCopy.m_dtDataStart = GetTime(a_nFirst);
			// Goes through the setter so the copy's flags describe only the slice.
			objCopy.DataReadings = m_objDataReadings.GetRange(a_nFirst, a_nCount);
			// Slices the fill flags only when this block has them; otherwise the copy keeps the
			// empty array that came from Clone.
			if (m_bFilled.Length > 0)
			{
				objCopy.m_bFilled = new bool[a_nCount];
				Array.Copy(m_bFilled, a_nFirst, objCopy.m_bFilled, 0, a_nCount);
			}
			return objCopy;
		}
	}
}
