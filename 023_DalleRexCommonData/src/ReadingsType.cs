using System;
using System.Reflection;

namespace DalleRex.CommonData
{
	/// <summary>
	/// How the readings of a logging function relate to their interval. The parts name some kinds in more than one
	/// way: those names are aliases of one value.
	/// </summary>
	public enum ReadingsTypeEnum
	{
		None = 0,
		Average,
		Cumulative,
		Instant,
		Maximum,
		Minimum,
		Normal,
		Flow,
		Pressure,
		Volume,
		DailyIntervalFlowTotal,
		MaximumIntervalFlow,
		Accumulator,
		ProportionalDifferential,
		StateActualMeasureLogging,
		StateMeasureLogging,
		VoltageAcousticCurrentLogging,

		eAverage = Average,
		ReadingsTypeNonCumulative = Average,
		eCumulative = Cumulative,
		Cummulative = Cumulative,
		ReadingsTypeTotalAtPeriodEnd = Cumulative,
		ReadingsTypeNonCumulativeMaximum = Maximum,
		ReadingsTypeNonCumulativeMinimum = Minimum,
		/// <summary>Readings as logged, with nothing derived from them: the series the WINS exports write.</summary>
		Differential = None,
		Secondary = None,
		rtLogging = None,
	}

	/// <summary>
	/// The readings type of a logging function.
	/// </summary>
	[Serializable]
	public class ReadingsType
	{
		//----------------------------------------------------------------
		private ReadingsTypeEnum m_eReadingsType;

		//----------------------------------------------------------------
		public ReadingsType(ReadingsTypeEnum a_eReadingsType)
		{
			m_eReadingsType = a_eReadingsType;
		}

		//----------------------------------------------------------------
		public ReadingsTypeEnum ReadingsTypeEnum
		{
			get { return m_eReadingsType; }
		}

		//----------------------------------------------------------------
		public static explicit operator ReadingsType(ReadingsTypeEnum a_eReadingsType)
		{
			return new ReadingsType(a_eReadingsType);
		}

		//----------------------------------------------------------------
		public static implicit operator ReadingsTypeEnum(ReadingsType a_objReadingsType)
		{
			return a_objReadingsType.m_eReadingsType;
		}

		//----------------------------------------------------------------
		public override string ToString()
		{
			return ToString(true);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The name of the type (its first name, not an alias); the same in English and in the language of the program.
		/// </summary>
		public string ToString(bool a_bEnglish)
		{
			foreach (FieldInfo objField in typeof(ReadingsTypeEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if ((ReadingsTypeEnum)objField.GetValue(null) == m_eReadingsType)
				{
					return objField.Name;
				}
			}
			return m_eReadingsType.ToString();
		}
	}
}
