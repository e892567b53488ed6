namespace DalleRex.CommonData
{
	/// <summary>
	/// The host's unit codes. 0 means no code. Values 0 to 21 are the XiLog logger's own unit
	/// numbers (DataUnitsType.Index is sent to the logger), in the order the logger lists them.
	/// Names that spell one unit another way are aliases of one value.
	/// </summary>
	public enum DataUnitsEnum
	{
		/// <summary>No code.</summary>
		Undefined = 0,
		Null = Undefined,
		UnitsNone = Undefined,

		#region XiLog unit numbers
		Mdb = 1,
		MVolts = 2,
		Volts = 3,
		Voltage = Volts,
		mA = 4,
		Percent = 5,
		K = 6,
		DegC = 7,
		C = DegC,
		Psig = 8,
		InHg = 9,
		RH = 10,
		M3 = 11,
		cu_meter = M3,
		M3PerDay = 12,
		/// <summary>Flow as a rate, in whatever flow units the data has.</summary>
		Flow = 13,
		duFlow = Flow,
		LitresPerSec = 14,
		lpersec = LitresPerSec,
		LitresPerSecond = LitresPerSec,
		GallonsPerMin = 15,
		USGPM = GallonsPerMin,
		TotalFlow = 16,
		M = 17,
		Metres = M,
		MmHg = 18,
		Stamp = 19,
		Distance = 20,
		Lperday = 21,
		#endregion

		#region Pressure
		Bar = 22,
		Bargauge = 23,
		/// <summary>Pressure, in whatever pressure units the data has.</summary>
		UnitsPressure = 24,
		Derived_Pressure_1 = 25,
		#endregion

		#region Volume
		/// <summary>Volume, in whatever volume units the data has.</summary>
		Volume = 26,
		duVolume = Volume,
		UnitsVolume = Volume,
		Litres = 27,
		liter = Litres,
		MegaLitres = 28,
		eUnits_ML = MegaLitres,
		CubicFeet = 29,
		cuft = CubicFeet,
		USGallons = 30,
		US_gal = USGallons,
		US_miliongal = 31,
		ImperialGallons = 32,
		#endregion

		#region Flow
		LitresPerMinute = 33,
		lpermin = LitresPerMinute,
		lperhour = 34,
		m3persec = 35,
		m3perhr = 36,
		m3Hr = m3perhr,
		USGPS = 37,
		USGPH = 38,
		USGPD = 39,
		USMilGPD = 40,
		cuft_sec = 41,
		cuft_min = 42,
		cuft_hour = 43,
		ftHr = cuft_hour,
		cuft_day = 44,
		#endregion

		#region Level
		Millimetres = 45,
		#endregion

		#region Counts and rates
		Pulses = 46,
		PulsesPerSecond = 47,
		PulsesPerMinute = 48,
		DataUnitsPerSecond = 49,
		Rpm = 50,
		RpmHrt = 51,
		#endregion

		#region Other
		phUnits = 52,
		IVALUE = 53,
		/// <summary>The default units of the data's kind.</summary>
		Default = 54,
		NoDisplay = 55,
		OffDataUnits = 56
		#endregion
	}
}
