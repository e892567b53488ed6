using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace DalleRex.CommonData
{
	/// <summary>
	/// A unit of measure: its description and abbreviation, the kind of quantity it measures,
	/// and the factor (and offset) that takes a value in it to the base unit of that kind.
	/// Units of one kind convert through the base unit; units with no factor (categories such
	/// as Volume or duFlow) convert to nothing but themselves.
	/// </summary>
	public class DataUnitsType
	{
		#region Unit table

		/// <summary>
		/// Kinds of quantity; the base unit of each is named beside it.
		/// </summary>
		private enum UnitFamily
		{
			None,
			Flow,			// litres per second
			Volume,			// litres
			Pressure,		// bar
			Length,			// metres
			Temperature,	// degrees Celsius
			Voltage,		// volts
			Current,		// milliamps
			Percent,		// percent
			Humidity,		// percent relative humidity
			PulseRate		// per second
		}

		/// <summary>
		/// One row of the unit table. A NaN factor means the unit has no size of its own.
		/// </summary>
		private class UnitInfo
		{
			public DataUnitsEnum m_eUnits;
			public string m_strDescription;
			public string m_strShortDescription;
			public UnitFamily m_eFamily;
			public double m_dblFactor;
			public double m_dblOffset;
			public string[] m_strOtherNames;

			public UnitInfo(DataUnitsEnum a_eUnits, string a_strDescription, string a_strShort, UnitFamily a_eFamily, double a_dblFactor, double a_dblOffset, params string[] a_strOtherNames)
			{
				m_eUnits				= a_eUnits;
				m_strDescription		= a_strDescription;
				m_strShortDescription	= a_strShort;
				m_eFamily				= a_eFamily;
				m_dblFactor				= a_dblFactor;
				m_dblOffset				= a_dblOffset;
				m_strOtherNames			= a_strOtherNames;
			}

			public bool IsConvertable
			{
				get { return m_eFamily != UnitFamily.None && !double.IsNaN(m_dblFactor); }
			}
		}

		private const double USGallonLitres	= 3.785411784;
		private const double CubicFootLitres	= 28.316846592;
		private const double Minute			= 60.0;
		private const double Hour				= 3600.0;
		private const double Day				= 86400.0;

		/// <summary>
		/// Every unit once, grouped by kind; GetConvertableUnits lists a kind in this order.
		/// </summary>
		private static readonly UnitInfo[] M_Units = new UnitInfo[]
		{
			new UnitInfo(DataUnitsEnum.Undefined,			"No units",							"none",		UnitFamily.None,		double.NaN,	0),

			new UnitInfo(DataUnitsEnum.LitresPerSec,		"Litres per second",				"l/s",		UnitFamily.Flow,		1.0,								0, "lps"),
			new UnitInfo(DataUnitsEnum.LitresPerMinute,		"Litres per minute",				"l/min",	UnitFamily.Flow,		1.0 / Minute,						0, "l/m", "lpm"),
			new UnitInfo(DataUnitsEnum.lperhour,			"Litres per hour",					"l/h",		UnitFamily.Flow,		1.0 / Hour,							0, "l/hr"),
			new UnitInfo(DataUnitsEnum.Lperday,				"Litres per day",					"l/d",		UnitFamily.Flow,		1.0 / Day,							0, "l/day"),
			new UnitInfo(DataUnitsEnum.m3persec,			"Cubic metres per second",			"m3/s",		UnitFamily.Flow,		1000.0,								0),
			new UnitInfo(DataUnitsEnum.m3perhr,				"Cubic metres per hour",			"m3/h",		UnitFamily.Flow,		1000.0 / Hour,						0, "m3/hr"),
			new UnitInfo(DataUnitsEnum.M3PerDay,			"Cubic metres per day",				"m3/d",		UnitFamily.Flow,		1000.0 / Day,						0, "m3/day"),
			new UnitInfo(DataUnitsEnum.USGPS,				"US gallons per second",			"USgal/s",	UnitFamily.Flow,		USGallonLitres,						0, "USGPS"),
			new UnitInfo(DataUnitsEnum.USGPM,				"US gallons per minute",			"USgal/min",UnitFamily.Flow,		USGallonLitres / Minute,			0, "gpm", "USGPM"),
			new UnitInfo(DataUnitsEnum.USGPH,				"US gallons per hour",				"USgal/h",	UnitFamily.Flow,		USGallonLitres / Hour,				0, "USGPH"),
			new UnitInfo(DataUnitsEnum.USGPD,				"US gallons per day",				"USgal/d",	UnitFamily.Flow,		USGallonLitres / Day,				0, "USGPD"),
			new UnitInfo(DataUnitsEnum.USMilGPD,			"US million gallons per day",		"USMgal/d",	UnitFamily.Flow,		USGallonLitres * 1000000.0 / Day,	0, "MGD"),
			new UnitInfo(DataUnitsEnum.cuft_sec,			"Cubic feet per second",			"ft3/s",	UnitFamily.Flow,		CubicFootLitres,					0, "cfs"),
			new UnitInfo(DataUnitsEnum.cuft_min,			"Cubic feet per minute",			"ft3/min",	UnitFamily.Flow,		CubicFootLitres / Minute,			0, "cfm"),
			new UnitInfo(DataUnitsEnum.cuft_hour,			"Cubic feet per hour",				"ft3/h",	UnitFamily.Flow,		CubicFootLitres / Hour,				0, "ft3/hr"),
			new UnitInfo(DataUnitsEnum.cuft_day,			"Cubic feet per day",				"ft3/d",	UnitFamily.Flow,		CubicFootLitres / Day,				0),
			new UnitInfo(DataUnitsEnum.Flow,				"Flow",								"flow",		UnitFamily.Flow,		double.NaN,							0),

			new UnitInfo(DataUnitsEnum.Litres,				"Litres",							"l",		UnitFamily.Volume,		1.0,								0, "ltr"),
			new UnitInfo(DataUnitsEnum.M3,					"Cubic metres",						"m3",		UnitFamily.Volume,		1000.0,								0),
			new UnitInfo(DataUnitsEnum.MegaLitres,			"Megalitres",						"Ml",		UnitFamily.Volume,		1000000.0,							0, "ML"),
			new UnitInfo(DataUnitsEnum.CubicFeet,			"Cubic feet",						"ft3",		UnitFamily.Volume,		CubicFootLitres,					0, "cuft"),
			new UnitInfo(DataUnitsEnum.USGallons,			"US gallons",						"USgal",	UnitFamily.Volume,		USGallonLitres,						0),
			new UnitInfo(DataUnitsEnum.US_miliongal,		"US million gallons",				"USMgal",	UnitFamily.Volume,		USGallonLitres * 1000000.0,			0),
			new UnitInfo(DataUnitsEnum.ImperialGallons,		"Imperial gallons",					"gal",		UnitFamily.Volume,		4.54609,							0),
			new UnitInfo(DataUnitsEnum.Volume,				"Volume",							"volume",	UnitFamily.Volume,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.TotalFlow,			"Total flow",						"total",	UnitFamily.Volume,		double.NaN,							0),

			new UnitInfo(DataUnitsEnum.Bar,					"Bar",								"bar",		UnitFamily.Pressure,	1.0,								0),
			new UnitInfo(DataUnitsEnum.Bargauge,			"Bar gauge",						"barg",		UnitFamily.Pressure,	1.0,								0),
			new UnitInfo(DataUnitsEnum.Psig,				"Pounds per square inch gauge",		"psig",		UnitFamily.Pressure,	0.0689475729,						0, "psi"),
			new UnitInfo(DataUnitsEnum.InHg,				"Inches of mercury",				"inHg",		UnitFamily.Pressure,	0.0338638866,						0),
			new UnitInfo(DataUnitsEnum.MmHg,				"Millimetres of mercury",			"mmHg",		UnitFamily.Pressure,	0.00133322387,						0),
			new UnitInfo(DataUnitsEnum.UnitsPressure,		"Pressure",							"pressure",	UnitFamily.Pressure,	double.NaN,							0),
			new UnitInfo(DataUnitsEnum.Derived_Pressure_1,	"Derived pressure",					"dp",		UnitFamily.Pressure,	double.NaN,							0),

			new UnitInfo(DataUnitsEnum.Metres,				"Metres",							"m",		UnitFamily.Length,		1.0,								0),
			new UnitInfo(DataUnitsEnum.Millimetres,			"Millimetres",						"mm",		UnitFamily.Length,		0.001,								0),
			new UnitInfo(DataUnitsEnum.Distance,			"Distance",							"dist",		UnitFamily.Length,		double.NaN,							0),

			new UnitInfo(DataUnitsEnum.DegC,				"Degrees Celsius",					"degC",		UnitFamily.Temperature,	1.0,								0, "\u00B0C"),
			new UnitInfo(DataUnitsEnum.K,					"Kelvin",							"K",		UnitFamily.Temperature,	1.0,								-273.15),

			new UnitInfo(DataUnitsEnum.Volts,				"Volts",							"V",		UnitFamily.Voltage,		1.0,								0),
			new UnitInfo(DataUnitsEnum.MVolts,				"Millivolts",						"mV",		UnitFamily.Voltage,		0.001,								0),
			new UnitInfo(DataUnitsEnum.mA,					"Milliamps",						"mA",		UnitFamily.Current,		1.0,								0),
			new UnitInfo(DataUnitsEnum.Percent,				"Percent",							"%",		UnitFamily.Percent,		1.0,								0),
			new UnitInfo(DataUnitsEnum.RH,					"Relative humidity",				"%RH",		UnitFamily.Humidity,	1.0,								0),

			new UnitInfo(DataUnitsEnum.PulsesPerSecond,		"Pulses per second",				"p/s",		UnitFamily.PulseRate,	1.0,								0),
			new UnitInfo(DataUnitsEnum.PulsesPerMinute,		"Pulses per minute",				"p/min",	UnitFamily.PulseRate,	1.0 / Minute,						0),
			new UnitInfo(DataUnitsEnum.DataUnitsPerSecond,	"Data units per second",			"units/s",	UnitFamily.PulseRate,	1.0,								0),
			new UnitInfo(DataUnitsEnum.Pulses,				"Pulses",							"pulses",	UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.Rpm,					"Revolutions per minute",			"rpm",		UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.RpmHrt,				"Revolutions per minute, hours run","rpmhrt",	UnitFamily.None,		double.NaN,							0),

			new UnitInfo(DataUnitsEnum.Mdb,					"Millidecibels",					"mdB",		UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.Stamp,				"Time stamp",						"stamp",	UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.phUnits,				"pH",								"pH",		UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.IVALUE,				"Value",							"value",	UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.Default,				"Default",							"default",	UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.NoDisplay,			"No display",						"nodisplay",UnitFamily.None,		double.NaN,							0),
			new UnitInfo(DataUnitsEnum.OffDataUnits,		"Off",								"off",		UnitFamily.None,		double.NaN,							0)
		};

		private static readonly Dictionary<DataUnitsEnum, UnitInfo> M_UnitLookup = BuildLookup();

		private static Dictionary<DataUnitsEnum, UnitInfo> BuildLookup()
		{
			Dictionary<DataUnitsEnum, UnitInfo> lookup = new Dictionary<DataUnitsEnum, UnitInfo>();
			foreach (UnitInfo info in M_Units)
			{
				lookup.Add(info.m_eUnits, info);
			}
			return lookup;
		}

		/// <summary>
		/// Null for a number that is no unit in the table.
		/// </summary>
		private static UnitInfo GetInfo(DataUnitsEnum a_eUnits)
		{
			UnitInfo info;
			return M_UnitLookup.TryGetValue(a_eUnits, out info) ? info : null;
		}

		/// <summary>
		/// The kind of quantity a logging function records; None where it has no fixed kind.
		/// </summary>
		private static UnitFamily GetFamily(LoggingFunctionEnum a_eFunction)
		{
			switch (a_eFunction)
			{
				case LoggingFunctionEnum.Flow:
				case LoggingFunctionEnum.FlowCubicMetresPerDay:
					return UnitFamily.Flow;
				case LoggingFunctionEnum.Volume:
				case LoggingFunctionEnum.FlowCubicMetres:
				case LoggingFunctionEnum.FlowTotalCufoot:
					return UnitFamily.Volume;
				case LoggingFunctionEnum.Pressure:
				case LoggingFunctionEnum.PRESSURE_OUTSIDE_RANGE:
				case LoggingFunctionEnum.DifferentialPressure:
				case LoggingFunctionEnum.Vacuum:
					return UnitFamily.Pressure;
				case LoggingFunctionEnum.Rainfall:
				case LoggingFunctionEnum.ACCUMULATOR:
				case LoggingFunctionEnum.INST:
				case LoggingFunctionEnum.Distance:
					return UnitFamily.Length;
				case LoggingFunctionEnum.TemperatureKelvin:
				case LoggingFunctionEnum.GeneralPurposeTemperature:
					return UnitFamily.Temperature;
				case LoggingFunctionEnum.Battery:
					return UnitFamily.Voltage;
				case LoggingFunctionEnum.Humidity:
				case LoggingFunctionEnum.Moisture:
					return UnitFamily.Humidity;
			}
			return UnitFamily.None;
		}

		/// <summary>
		/// The kind the given units belong to when they have a size of their own, else the kind
		/// of the logging function: a Flow function holding cubic metres is a volume, a Flow
		/// function asked about with the category Volume is a flow.
		/// </summary>
		private static UnitFamily GetFamily(LoggingFunctionEnum a_eFunction, DataUnitsEnum a_eUnits)
		{
			UnitInfo info = GetInfo(a_eUnits);
			if (info != null && info.IsConvertable)
			{
				return info.m_eFamily;
			}
			return GetFamily(a_eFunction);
		}

		/// <summary>
		/// The units a kind is shown in unless the user chooses others.
		/// </summary>
		private static DataUnitsEnum GetDefaultUnits(UnitFamily a_eFamily)
		{
			switch (a_eFamily)
			{
				case UnitFamily.Flow:			return DataUnitsEnum.LitresPerSec;
				case UnitFamily.Volume:			return DataUnitsEnum.M3;
				case UnitFamily.Pressure:		return DataUnitsEnum.Bar;
				case UnitFamily.Length:			return DataUnitsEnum.Metres;
				case UnitFamily.Temperature:	return DataUnitsEnum.DegC;
				case UnitFamily.Voltage:		return DataUnitsEnum.Volts;
				case UnitFamily.Current:		return DataUnitsEnum.mA;
				case UnitFamily.Percent:		return DataUnitsEnum.Percent;
				case UnitFamily.Humidity:		return DataUnitsEnum.RH;
				case UnitFamily.PulseRate:		return DataUnitsEnum.PulsesPerSecond;
			}
			return DataUnitsEnum.Undefined;
		}

		#endregion

		private DataUnitsEnum m_eDataUnits;

		public DataUnitsType() : this(DataUnitsEnum.Undefined) {}

		public DataUnitsType(DataUnitsEnum a_eDataUnits)
		{
			m_eDataUnits = a_eDataUnits;
		}

		#region Properties

		public DataUnitsEnum DataUnitsEnum
		{
			get { return m_eDataUnits; }
		}

		/// <summary>
		/// The unit number; for XiLog units it is the number the logger uses.
		/// </summary>
		public int Index
		{
			get { return (int)m_eDataUnits; }
		}

		/// <summary>
		/// The full name, e.g. "Litres per second".
		/// </summary>
		public string Description
		{
			get { return GetDescription(m_eDataUnits); }
		}

		/// <summary>
		/// The abbreviation, e.g. "l/s".
		/// </summary>
		public string ShortDescription
		{
			get { return GetShortDescription(m_eDataUnits); }
		}

		#endregion

		#region Text

		/// <summary>
		/// The abbreviation; Parse reads it back.
		/// </summary>
		public override string ToString()
		{
			return ShortDescription;
		}

		/// <summary>
		/// The abbreviation when a_bAbbreviated is set, else the full name.
		/// </summary>
		public string ToString(bool a_bAbbreviated)
		{
			return a_bAbbreviated ? ShortDescription : Description;
		}

		/// <summary>
		/// With a_bInvariant set, gives the code name (e.g. "LitresPerSec"), which does not change
		/// with the language and suits storage; otherwise as ToString(bool).
		/// </summary>
		public string ToString(bool a_bAbbreviated, bool a_bInvariant)
		{
			return a_bInvariant ? m_eDataUnits.ToString() : ToString(a_bAbbreviated);
		}

		/// <summary>
		/// The full name of the units; a number that is no unit gives the number.
		/// </summary>
		public static string GetDescription(DataUnitsEnum a_eDataUnits)
		{
			UnitInfo info = GetInfo(a_eDataUnits);
			return (info != null) ? info.m_strDescription : ((int)a_eDataUnits).ToString(CultureInfo.InvariantCulture);
		}

		private static string GetShortDescription(DataUnitsEnum a_eDataUnits)
		{
			UnitInfo info = GetInfo(a_eDataUnits);
			return (info != null) ? info.m_strShortDescription : ((int)a_eDataUnits).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads units from their abbreviation, full name, code name or a common other spelling,
		/// ignoring surrounding blanks. An exact match wins; failing that, case is ignored (the
		/// logger reports "BAR" for bar). Throws ArgumentException for unknown text.
		/// </summary>
		public static DataUnitsType Parse(string a_strUnits)
		{
			return Parse(a_strUnits, false);
		}

		/// <summary>
		/// As Parse(string); with a_bCaseSensitive set only an exact match counts, so that e.g.
		/// "Ml" (megalitres) is not read as some other unit spelt in another case.
		/// </summary>
		public static DataUnitsType Parse(string a_strUnits, bool a_bCaseSensitive)
		{
			if (a_strUnits == null)
			{
				throw new ArgumentNullException("a_strUnits");
			}
			string strUnits = a_strUnits.Trim();

			UnitInfo info = Find(strUnits, StringComparison.Ordinal);
			if (info == null && !a_bCaseSensitive)
			{
				info = Find(strUnits, StringComparison.OrdinalIgnoreCase);
			}
			if (info == null)
			{
				throw new ArgumentException(string.Format("Unknown data units '{0}'", a_strUnits), "a_strUnits");
			}
			return new DataUnitsType(info.m_eUnits);
		}

		private static UnitInfo Find(string a_strUnits, StringComparison a_eComparison)
		{
			foreach (UnitInfo info in M_Units)
			{
				if (string.Equals(info.m_strShortDescription, a_strUnits, a_eComparison)
					|| string.Equals(info.m_strDescription, a_strUnits, a_eComparison))
				{
					return info;
				}
			}
			foreach (string strName in Enum.GetNames(typeof(DataUnitsEnum)))
			{
				if (string.Equals(strName, a_strUnits, a_eComparison))
				{
					return GetInfo((DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), strName));
				}
			}
			foreach (UnitInfo info in M_Units)
			{
				foreach (string strName in info.m_strOtherNames)
				{
					if (string.Equals(strName, a_strUnits, a_eComparison))
					{
						return info;
					}
				}
			}
			return null;
		}

		#endregion

		#region Defaults and conversion

		/// <summary>
		/// The default units for data of the given function in the given units: the default of
		/// the kind the units belong to, or of the function's kind when the units are a category
		/// or Default. Rainfall and rain accumulations default to millimetres. Undefined when
		/// neither has a kind.
		/// </summary>
		public static DataUnitsEnum GetDefaultUnits(LoggingFunctionEnum a_eFunction, DataUnitsEnum a_eUnits)
		{
			UnitFamily eFamily = GetFamily(a_eFunction, a_eUnits);
			if (eFamily == UnitFamily.Length && GetFamily(a_eFunction) == UnitFamily.Length
				&& (a_eFunction == LoggingFunctionEnum.Rainfall || a_eFunction == LoggingFunctionEnum.ACCUMULATOR))
			{
				return DataUnitsEnum.Millimetres;
			}
			return GetDefaultUnits(eFamily);
		}

		/// <summary>
		/// The units the logging function's readings are shown in unless the user chooses others: the default for its
		/// kind and units, or its own units when neither has a kind.
		/// </summary>
		public static DataUnitsType GetDefaultUnits(LoggingFunction a_objLoggingFunction)
		{
			DataUnitsEnum eUnits = GetDefaultUnits(a_objLoggingFunction.Type.LoggingFunctionEnum, a_objLoggingFunction.DataUnits.DataUnitsEnum);
			return new DataUnitsType(eUnits == DataUnitsEnum.Undefined ? a_objLoggingFunction.DataUnits.DataUnitsEnum : eUnits);
		}

		/// <summary>
		/// Every unit the data can be shown in (those of the same kind that have a size), or null
		/// when it has no kind.
		/// </summary>
		public static DataUnitsType[] GetConvertableUnits(LoggingFunctionEnum a_eFunction, DataUnitsEnum a_eUnits)
		{
			UnitFamily eFamily = GetFamily(a_eFunction, a_eUnits);
			if (eFamily == UnitFamily.None)
			{
				return null;
			}
			ArrayList units = new ArrayList();
			foreach (UnitInfo info in M_Units)
			{
				if (info.m_eFamily == eFamily && info.IsConvertable)
				{
					units.Add(new DataUnitsType(info.m_eUnits));
				}
			}
			return (DataUnitsType[])units.ToArray(typeof(DataUnitsType));
		}

		/// <summary>
		/// Converts a value between units of one kind; false, with the value unchanged, when
		/// they are of different kinds or either has no size.
		/// </summary>
		public static bool TryConvertUnits(double a_dblValue, DataUnitsEnum a_eFrom, DataUnitsEnum a_eTo, out double a_dblResult)
		{
			a_dblResult = a_dblValue;
			if (a_eFrom == a_eTo)
			{
				return true;
			}
			UnitInfo from = GetInfo(a_eFrom);
			UnitInfo to = GetInfo(a_eTo);
			if (from == null || to == null || !from.IsConvertable || !to.IsConvertable || from.m_eFamily != to.m_eFamily)
			{
				return false;
			}
			double dblBase = a_dblValue * from.m_dblFactor + from.m_dblOffset;
			a_dblResult = (dblBase - to.m_dblOffset) / to.m_dblFactor;
			return true;
		}

		/// <summary>
		/// Converts a value between units of one kind, e.g. 3.6 m3/h gives 1 l/s. Values that
		/// cannot be converted (different kinds, or units with no size) come back unchanged.
		/// </summary>
		public static double ConvertUnits(double a_dblValue, DataUnitsEnum a_eFrom, DataUnitsEnum a_eTo)
		{
			double dblResult;
			TryConvertUnits(a_dblValue, a_eFrom, a_eTo, out dblResult);
			return dblResult;
		}

		#endregion

		#region Equality and conversions

		/// <summary>
		/// Equal when the units are the same, whichever spelling built them; also equal to the
		/// same DataUnitsEnum value.
		/// </summary>
		public override bool Equals(object a_obj)
		{
			DataUnitsType other = a_obj as DataUnitsType;
			if (other != null)
			{
				return other.m_eDataUnits == m_eDataUnits;
			}
			if (a_obj is DataUnitsEnum)
			{
				return (DataUnitsEnum)a_obj == m_eDataUnits;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return m_eDataUnits.GetHashCode();
		}

		public static bool operator ==(DataUnitsType a_Left, DataUnitsType a_Right)
		{
			if (ReferenceEquals(a_Left, null))
			{
				return ReferenceEquals(a_Right, null);
			}
			return a_Left.Equals(a_Right);
		}

		public static bool operator !=(DataUnitsType a_Left, DataUnitsType a_Right)
		{
			return !(a_Left == a_Right);
		}

		/// <summary>
		/// Implicit so that Parse can be assigned to a DataUnitsEnum; null gives Undefined.
		/// </summary>
		public static implicit operator DataUnitsEnum(DataUnitsType a_Units)
		{
			return ReferenceEquals(a_Units, null) ? DataUnitsEnum.Undefined : a_Units.m_eDataUnits;
		}

		/// <summary>
		/// Explicit only: both directions implicit would make "cond ? enum : DataUnitsType"
		/// ambiguous.
		/// </summary>
		public static explicit operator DataUnitsType(DataUnitsEnum a_eUnits)
		{
			return new DataUnitsType(a_eUnits);
		}

		#endregion
	}
}
