using System;
using System.Collections;

namespace DalleRex.CommonData
{
	/// <summary>
	/// One logged series of a site: its kind, units and interval, and its readings in blocks. It also keeps a cursor
	/// over its readings (GetFirstReading, GetNextReading).
	/// </summary>
	[Serializable]
	public partial class LoggingFunction : IComparable
	{
		//----------------------------------------------------------------
		/// <summary>The value of a missing reading.</summary>
		public const double NO_VALUE = -9999.99;

		//----------------------------------------------------------------
		private string m_sName = "";
		private string m_sSiteName = "";
		private LoggingFunctionType m_objType = new LoggingFunctionType(LoggingFunctionEnum.Undefined);
		private ReadingsType m_objReadingsType = new ReadingsType(ReadingsTypeEnum.None);
		private DataUnitsType m_objDataUnits = new DataUnitsType(DataUnitsEnum.Undefined);
		private TimeSpan m_tsDataInterval = TimeSpan.FromMinutes(15);
		private ArrayList m_objDataBlocks = new ArrayList();
		private int m_nCursorBlock;
		private int m_nCursorIndex;
		private DataUnitsEnum m_eCursorUnits = DataUnitsEnum.Undefined;
		private bool m_bCursorIncludeNoValues = true;

		//----------------------------------------------------------------
		public LoggingFunction()
		{
		}

		//----------------------------------------------------------------
		public LoggingFunction(string a_sName, string a_sSiteName, LoggingFunctionEnum a_eType, ReadingsTypeEnum a_eReadingsType, DataUnitsEnum a_eDataUnits, TimeSpan a_tsDataInterval)
		{
			m_sName = a_sName;
			m_sSiteName = a_sSiteName;
			m_objType = new LoggingFunctionType(a_eType);
			m_objReadingsType = new ReadingsType(a_eReadingsType);
			m_objDataUnits = new DataUnitsType(a_eDataUnits);
			m_tsDataInterval = a_tsDataInterval;
		}

		#region Properties
		//----------------------------------------------------------------
		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		//----------------------------------------------------------------
		public string SiteName
		{
			get { return m_sSiteName; }
			set { m_sSiteName = value; }
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The function's description within its site: its name, and for a day's total, maximum or minimum of a series
		/// (named like the series) its readings type in brackets, as the database names it beside the series.
		/// </summary>
		public string FullDescription
		{
			get
			{
				switch (m_objReadingsType.ReadingsTypeEnum)
				{
					case ReadingsTypeEnum.Cumulative:
					case ReadingsTypeEnum.Volume:
					case ReadingsTypeEnum.DailyIntervalFlowTotal:
					case ReadingsTypeEnum.Maximum:
					case ReadingsTypeEnum.Minimum:
						return m_sName + " (" + m_objReadingsType.ToString(true) + ")";
				}
				return m_sName;
			}
		}

		//----------------------------------------------------------------
		public LoggingFunctionType Type
		{
			get { return m_objType; }
			set { m_objType = value; }
		}

		//----------------------------------------------------------------
		public ReadingsType ReadingsType
		{
			get { return m_objReadingsType; }
			set { m_objReadingsType = value; }
		}

		//----------------------------------------------------------------
		public DataUnitsType DataUnits
		{
			get { return m_objDataUnits; }
			set { m_objDataUnits = value; }
		}

		//----------------------------------------------------------------
		public TimeSpan DataInterval
		{
			get { return m_tsDataInterval; }
			set { m_tsDataInterval = value; }
		}

		//----------------------------------------------------------------
		/// <summary>The time of the first reading (MinValue when there is none).</summary>
		public DateTime DataStart
		{
			get { return m_objDataBlocks.Count == 0 ? DateTime.MinValue : ((LoggedDataBlock)m_objDataBlocks[0]).DataStart; }
		}

		//----------------------------------------------------------------
		/// <summary>The time of the last reading (MinValue when there is none).</summary>
		public DateTime DataFinish
		{
			get { return m_objDataBlocks.Count == 0 ? DateTime.MinValue : ((LoggedDataBlock)m_objDataBlocks[m_objDataBlocks.Count - 1]).DataFinish; }
		}

		//----------------------------------------------------------------
		/// <summary>The interval in the unit that fits it best (see MostAppropriateDataIntervalUnitsDesc).</summary>
		public double MostAppropriateDataIntervalUnits
		{
			get { return GetMostAppropriateTimeUnits(m_tsDataInterval); }
		}

		//----------------------------------------------------------------
		public string MostAppropriateDataIntervalUnitsDesc
		{
			get { return GetMostAppropriateTimeUnitsDesc(m_tsDataInterval); }
		}
		#endregion

		#region Data blocks
		//----------------------------------------------------------------
		/// <summary>The blocks of readings (LoggedDataBlock), in time order.</summary>
		public ArrayList GetDataBlocks()
		{
			return m_objDataBlocks;
		}

		//----------------------------------------------------------------
		public void ClearDataBlocks()
		{
			m_objDataBlocks.Clear();
		}

		//----------------------------------------------------------------
		/// <summary>Adds a block, in time order, and makes this its owner.</summary>
		public void AddDataBlock(LoggedDataBlock a_objBlock)
		{
			a_objBlock.Owner = this;
			int nIndex = 0;
			while (nIndex < m_objDataBlocks.Count && ((LoggedDataBlock)m_objDataBlocks[nIndex]).DataStart <= a_objBlock.DataStart)
			{
				nIndex++;
			}
			m_objDataBlocks.Insert(nIndex, a_objBlock);
		}

		//----------------------------------------------------------------
		/// <summary>Adds readings from the time on, converted from their units to those of this logging function.</summary>
		public void AddLoggedDataBlock(DateTime a_dtStart, double[] a_dValues, DataUnitsEnum a_eUnits)
		{
			AddLoggedDataBlock(a_dtStart, new ArrayList(a_dValues), a_eUnits);
		}

		//----------------------------------------------------------------
		public void AddLoggedDataBlock(DateTime a_dtStart, ArrayList a_objValues, DataUnitsEnum a_eUnits)
		{
			ArrayList objReadings = new ArrayList(a_objValues.Count);
			foreach (object objValue in a_objValues)
			{
				double dValue = Convert.ToDouble(objValue);
				objReadings.Add(IsNoValueReading(dValue) ? NO_VALUE : ConvertReading(dValue, a_eUnits, m_objDataUnits.DataUnitsEnum));
			}
			LoggedDataBlock objBlock = new LoggedDataBlock(this);
			objBlock.DataStart = a_dtStart;
			objBlock.DataReadings = objReadings;
			AddDataBlock(objBlock);
		}

		//----------------------------------------------------------------
		/// <summary>A copy with the same description and copies of the blocks.</summary>
		public LoggingFunction Clone()
		{
			LoggingFunction objClone = (LoggingFunction)MemberwiseClone();
			objClone.m_objDataBlocks = new ArrayList();
			foreach (LoggedDataBlock objBlock in m_objDataBlocks)
			{
				objClone.m_objDataBlocks.Add(objBlock.Clone(objClone));
			}
			return objClone;
		}
		#endregion

		#region Readings
		//----------------------------------------------------------------
		/// <summary>Puts the cursor on the first reading at or after the time; false when there is none.</summary>
		public bool GetFirstReading(out double a_dValue, out DateTime a_dtTime, DateTime a_dtStart)
		{
			return GetFirstReading(out a_dValue, out a_dtTime, a_dtStart, new DataUnitsType(DataUnitsEnum.Undefined), true);
		}

		//----------------------------------------------------------------
		/// <summary>Puts the cursor on the first reading; the cursor passes over missing readings unless a_bIncludeNoValues.</summary>
		public bool GetFirstReading(out double a_dValue, out DateTime a_dtTime, bool a_bIncludeNoValues)
		{
			return GetFirstReading(out a_dValue, out a_dtTime, DateTime.MinValue, new DataUnitsType(DataUnitsEnum.Undefined), a_bIncludeNoValues);
		}

		//----------------------------------------------------------------
		public bool GetFirstReading(out double a_dValue, out DateTime a_dtTime, DateTime a_dtStart, bool a_bIncludeNoValues)
		{
			return GetFirstReading(out a_dValue, out a_dtTime, a_dtStart, new DataUnitsType(DataUnitsEnum.Undefined), a_bIncludeNoValues);
		}

		//----------------------------------------------------------------
		/// <summary>Puts the cursor on the first reading, missing ones included; it and the readings after it come in the units.</summary>
		public bool GetFirstReading(ref double a_dValue, ref DateTime a_dtTime, DataUnitsEnum a_eUnits)
		{
			return GetFirstReading(out a_dValue, out a_dtTime, DateTime.MinValue, new DataUnitsType(a_eUnits), true);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Puts the cursor on the first reading at or after the time; it and the readings after it come in the units
		/// (those of the logging function when Undefined). The cursor passes over missing readings unless
		/// a_bIncludeNoValues. False when there is no reading.
		/// </summary>
		public bool GetFirstReading(out double a_dValue, out DateTime a_dtTime, DateTime a_dtStart, DataUnitsType a_objUnits, bool a_bIncludeNoValues)
		{
			m_eCursorUnits = a_objUnits.DataUnitsEnum;
			m_bCursorIncludeNoValues = a_bIncludeNoValues;
			for (m_nCursorBlock = 0; m_nCursorBlock < m_objDataBlocks.Count; m_nCursorBlock++)
			{
				m_nCursorIndex = CursorBlock.IndexAtOrAfter(a_dtStart);
				if (m_nCursorIndex < CursorBlock.DataReadings.Count)
				{
					break;
				}
			}
			m_nCursorIndex--;
			return GetNextReading(out a_dValue, out a_dtTime);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// As GetFirstReading(DateTime, DataUnitsType, bool): the readings come in the units when a_bConvertUnits is
		/// set, else in those of the logging function.
		/// </summary>
		public bool GetFirstReading(out double a_dValue, out DateTime a_dtTime, DateTime a_dtStart, DataUnitsEnum a_eUnits, bool a_bIncludeNoValues, bool a_bConvertUnits)
		{
			return GetFirstReading(out a_dValue, out a_dtTime, a_dtStart, new DataUnitsType(a_bConvertUnits ? a_eUnits : DataUnitsEnum.Undefined), a_bIncludeNoValues);
		}

		//----------------------------------------------------------------
		/// <summary>Moves the cursor to the next reading; false after the last.</summary>
		public bool GetNextReading(out double a_dValue, out DateTime a_dtTime)
		{
			do
			{
				if (m_nCursorBlock < m_objDataBlocks.Count && ++m_nCursorIndex >= CursorBlock.DataReadings.Count)
				{
					m_nCursorBlock++;
					m_nCursorIndex = 0;
				}
			}
			while (ReadCursor(out a_dValue, out a_dtTime) && !m_bCursorIncludeNoValues && IsNoValueReading(a_dValue));
			return m_nCursorBlock < m_objDataBlocks.Count;
		}

		//----------------------------------------------------------------
		/// <summary>As GetNextReading; false also after the time.</summary>
		public bool GetNextReading(out double a_dValue, out DateTime a_dtTime, DateTime a_dtFinish)
		{
			return GetNextReading(out a_dValue, out a_dtTime) && a_dtTime <= a_dtFinish;
		}

		//----------------------------------------------------------------
		/// <summary>As GetNextReading with the finish; a_bValid tells whether the reading is a real one (not missing).</summary>
		public bool GetNextReading(out double a_dValue, out DateTime a_dtTime, DateTime a_dtFinish, ref bool a_bValid)
		{
			bool bMore = GetNextReading(out a_dValue, out a_dtTime, a_dtFinish);
			a_bValid = !IsNoValueReading(a_dValue);
			return bMore;
		}

		//----------------------------------------------------------------
		/// <summary>The reading of the interval that holds the time; false when there is none.</summary>
		public bool GetReadingContaining(DateTime a_dtTime, out double a_dValue)
		{
			foreach (LoggedDataBlock objBlock in m_objDataBlocks)
			{
				if (a_dtTime >= objBlock.DataStart && a_dtTime < objBlock.DataFinish + m_tsDataInterval)
				{
					a_dValue = objBlock.GetReading((int)((a_dtTime - objBlock.DataStart).Ticks / m_tsDataInterval.Ticks));
					return true;
				}
			}
			a_dValue = NO_VALUE;
			return false;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The first reading at or after the time, in the units, passing over missing readings when a_bSkipNoValues;
		/// the time becomes that of the reading. NO_VALUE, with the time unchanged, when there is none.
		/// </summary>
		public double GetReading(ref DateTime a_dtTime, bool a_bSkipNoValues, DataUnitsEnum a_eUnits)
		{
			double dValue;
			DateTime dtReading;
			if (!GetFirstReading(out dValue, out dtReading, a_dtTime, new DataUnitsType(a_eUnits), !a_bSkipNoValues))
			{
				return NO_VALUE;
			}
			a_dtTime = dtReading;
			return dValue;
		}

		//----------------------------------------------------------------
		private LoggedDataBlock CursorBlock
		{
			get { return (LoggedDataBlock)m_objDataBlocks[m_nCursorBlock]; }
		}

		//----------------------------------------------------------------
		private bool ReadCursor(out double a_dValue, out DateTime a_dtTime)
		{
			if (m_nCursorBlock >= m_objDataBlocks.Count)
			{
				a_dValue = NO_VALUE;
				a_dtTime = DateTime.MaxValue;
				return false;
			}
			a_dValue = ConvertReading(CursorBlock.GetReading(m_nCursorIndex), m_objDataUnits.DataUnitsEnum, m_eCursorUnits);
			a_dtTime = CursorBlock.GetTime(m_nCursorIndex);
			return true;
		}

		//----------------------------------------------------------------
		/// <summary>The reading in other units; a missing reading stays missing.</summary>
		public static double ConvertReading(double a_dValue, DataUnitsEnum a_eFrom, DataUnitsEnum a_eTo)
		{
			return IsNoValueReading(a_dValue) || a_eFrom == a_eTo || a_eFrom == DataUnitsEnum.Undefined || a_eTo == DataUnitsEnum.Undefined
				? a_dValue : DataUnitsType.ConvertUnits(a_dValue, a_eFrom, a_eTo);
		}

		//----------------------------------------------------------------
		public static bool IsNoValueReading(double a_dValue)
		{
			return Math.Abs(a_dValue - NO_VALUE) < 0.001;
		}
		#endregion

		#region Intervals
		//----------------------------------------------------------------
		/// <summary>The interval in days, hours, minutes or seconds: the largest unit that divides it.</summary>
		public static double GetMostAppropriateTimeUnits(TimeSpan a_tsInterval)
		{
			return a_tsInterval.TotalSeconds / GetMostAppropriateUnitSeconds(a_tsInterval);
		}

		//----------------------------------------------------------------
		public static string GetMostAppropriateTimeUnitsDesc(TimeSpan a_tsInterval)
		{
			return GetMostAppropriateTimeUnitsDesc(a_tsInterval, false);
		}

		//----------------------------------------------------------------
		/// <summary>The name of the unit of GetMostAppropriateTimeUnits, or its abbreviation.</summary>
		public static string GetMostAppropriateTimeUnitsDesc(TimeSpan a_tsInterval, bool a_bAbbreviated)
		{
			string sUnit;
			switch (GetMostAppropriateUnitSeconds(a_tsInterval))
			{
				case 86400: sUnit = "Day"; break;
				case 3600: sUnit = "Hour"; break;
				case 60: sUnit = "Minute"; break;
				default: sUnit = "Second"; break;
			}
			return Language.GetString(a_bAbbreviated ? "sr" + sUnit + "Abr" : GetMostAppropriateTimeUnits(a_tsInterval) == 1 ? "sr" + sUnit : "sr" + sUnit + "s");
		}

		//----------------------------------------------------------------
		private static int GetMostAppropriateUnitSeconds(TimeSpan a_tsInterval)
		{
			long lSeconds = (long)a_tsInterval.TotalSeconds;
			foreach (int nUnit in new int[] { 86400, 3600, 60 })
			{
				if (lSeconds >= nUnit && lSeconds % nUnit == 0)
				{
					return nUnit;
				}
			}
			return 1;
		}

		//----------------------------------------------------------------
		/// <summary>The units a logging function of the kind has unless it says otherwise.</summary>
		public static DataUnitsEnum GetDefaultUnits(LoggingFunctionEnum a_eType)
		{
			return DataUnitsType.GetDefaultUnits(a_eType, DataUnitsEnum.Undefined);
		}
		#endregion

		//----------------------------------------------------------------
		public bool IsFlow()
		{
			return m_objType.LoggingFunctionEnum == LoggingFunctionEnum.Flow;
		}

		//----------------------------------------------------------------
		public bool IsCumulative()
		{
			return m_objReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Cumulative;
		}

		//----------------------------------------------------------------
		/// <summary>True when both describe the same series (site, name, kind, units and interval).</summary>
		public bool IsEqualTo(LoggingFunction a_objOther)
		{
			return a_objOther != null && a_objOther.m_sSiteName == m_sSiteName && a_objOther.m_sName == m_sName
				&& a_objOther.m_objType.LoggingFunctionEnum == m_objType.LoggingFunctionEnum
				&& a_objOther.m_objDataUnits.DataUnitsEnum == m_objDataUnits.DataUnitsEnum
				&& a_objOther.m_tsDataInterval == m_tsDataInterval;
		}

		//----------------------------------------------------------------
		public int CompareTo(object a_objOther)
		{
			LoggingFunction objOther = a_objOther as LoggingFunction;
			return objOther == null ? 1 : string.Compare(FullDescription, objOther.FullDescription, StringComparison.OrdinalIgnoreCase);
		}
	}
}
