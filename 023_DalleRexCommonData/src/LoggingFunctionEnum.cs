namespace DalleRex.CommonData
{
	/// <summary>
	/// The kind of a logging function. The numbers of the first values are the XiLog channel
	/// description codes sent to the logger (1 is the digital default, 2 the analogue default).
	/// Names that spell the same kind another way are aliases of one value.
	/// </summary>
	public enum LoggingFunctionEnum
	{
		Undefined = -1,
		None = 0,
		/// <summary>Flow rate.</summary>
		Flow = 1,
		FLOW = Flow,
		eFlow = Flow,
		lfFlow = Flow,
		WaterFlow = Flow,
		FlowLogging = Flow,
		FlowRateLitresPerSecond = Flow,
		/// <summary>Pressure.</summary>
		Pressure = 2,
		PRESSURE = Pressure,
		PressureLogging = Pressure,
		/// <summary>Rainfall.</summary>
		Rainfall = 3,
		RAIN = Rainfall,
		NoDisplay = 4,
		MaximumVal = 5,
		MinimumVal = 6,
		AlarmQuality1 = 7,
		AlarmQuality2 = 8,
		YearlyMinMax = 9,
		PeriodAverage = 10,
		PeriodTotal = 11,
		Battery = 12,
		GeneralPurpose = 13,
		TemperatureKelvin = 14,
		GeneralPurposeTemperature = 15,
		Humidity = 16,
		FlowCubicMetres = 17,
		FlowCubicMetresPerDay = 18,
		FlowTotalCufoot = 19,
		Distance = 20,
		Vacuum = 21,
		Event = 22,
		Moisture = 23,
		ANALOG_DATA = 24,
		PRESSURE_OUTSIDE_RANGE = 25,
		DifferentialPressure = 26,
		/// <summary>Cumulative volume.</summary>
		Volume = 27,
		/// <summary>A series stored as it was logged, with no derivation.</summary>
		eLoggingFunctionStraight = 28,
		ACCUMULATOR = 29,
		INST = 30,
		StateRange = 31,
		Dosage = 32,
		Standard = 33,
		Rate = 34,
		Storage = 35,
		TSCMonitor = 36
	}
}
