/*
 * Defines the analogue sensor model: a catalogue of fixed sensor presets, held in a singleton
 * collection, from which single sensor objects copy their settings by index. AnalogueSensors
 * builds its list once, when its static instance is created. The list holds a default "no sensor"
 * entry plus the preset array, and is then sorted. AnalogueSensor(int) looks up a preset through
 * that singleton and copies its base value, span, sensitivity and zero offset along with the base
 * sensor fields. The sensor's AnalogueType, wrapped in AnalogueSensorType, decides which data
 * units and which offset unit it reports. AnalogueSensorTypes enumerates one type object per enum
 * value and offers lookups by enum, integer or name.
 */
namespace Valmebex.Logger.XiLog.HW.Sensors
{
	using System;
    
	using DalleRex.CommonData;
    using Valmebex.Logger.XiLog.HW.Utilities;
	
	#region Analogue Sensor Class

	/// <summary>
	/// Holds the four calibration numbers of one analogue input; they have no setters and change
	/// only through the constructor or Copy.
	/// </summary>
	public class AnalogueSensor : Sensor
	{
		private float m_BaseValue;
		private float m_Span;
		private float m_Sensitivity;
		private float m_ZeroOffset;

		/// <summary>
		/// Builds the placeholder for an unset input: index -1, the NO_SENSOR type, every
		/// calibration value -1 and no default logging. It doesn't read AnalogueSensors.Instance,
		/// so the AnalogueSensors constructor can use it while the singleton is still being built.
		/// </summary>
		public AnalogueSensor()
			: this(-1, XiLogRes.GetResourceString("NO_SENSOR"), 
			AnalogueSensorType.AnalogueType.NO_SENSOR,
			-1, -1, -1, -1, LoggingFunctionEnum.None ) { }

		public AnalogueSensor(int sensorIndex) : this()
		{
			// Reads AnalogueSensors.Instance, which is still null while that class's static
			// instance is being constructed, so this constructor must not be called from inside
			// AnalogueSensors. If the lookup yields null or a non-analogue sensor, Copy ignores it
			// and the placeholder values from this() remain.
			Copy(AnalogueSensors.Instance.LookUp(sensorIndex));
		}

		public AnalogueSensor(int index, 
			string SensorName, 
			AnalogueSensorType.AnalogueType SensorType,
			float baseValue, 
			float span, 
			float sensitivity, 
			float zeroOffset,
			LoggingFunctionEnum defLogging ) : base(index, SensorName, defLogging)
		{
			// Each sensor gets its own type wrapper here, so calling AnalogueSensorType.Copy on
			// this object does not change the type of any preset it was built alongside.
			this.m_objSensorType = new AnalogueSensorType(SensorType);
			this.m_BaseValue = baseValue;
			this.m_Span = span;
			this.m_Sensitivity = sensitivity;
			this.m_ZeroOffset = zeroOffset;
		}

		public override void Copy(Sensor sensor)
		{
			AnalogueSensor obj = sensor as AnalogueSensor;
			// Only an AnalogueSensor argument is copied; null or another Sensor subtype leaves
			// this object wholly unchanged, base fields included, because the return comes before
			// BaseCopy.
			if (obj == null) return;

			BaseCopy(obj);
			this.m_BaseValue	= obj.m_BaseValue;
			this.m_Span			= obj.m_Span;
			this.m_Sensitivity  = obj.m_Sensitivity;
			this.m_ZeroOffset	= obj.m_ZeroOffset;
		}

		public override DataUnit[] GetDataUnits()
		{
			// VOLTAGE and CURRENT inputs offer Percent and Voltage, while TRANSDUCER, CHLORINE and
			// NO_SENSOR fall through to Percent only.
			AnalogueSensorType.AnalogueType type = ((AnalogueSensorType)this.m_objSensorType).SensorType;
			switch (type)
			{
                case AnalogueSensorType.AnalogueType.VOLTAGE:
                case AnalogueSensorType.AnalogueType.CURRENT:
					return DataUnits.GetDataUnits(new DataUnitsEnum[] {
												  DataUnitsEnum.Percent,
												  DataUnitsEnum.Voltage
													  });
			}
			return DataUnits.GetDataUnits(new DataUnitsEnum[] { DataUnitsEnum.Percent });
		}

		#region Property Accessors

		public float BaseValue
		{
			get { return m_BaseValue; }
		}

		public float Span
		{
			get { return m_Span; }
		}

		public float Sensitivity
		{
			get { return m_Sensitivity; }
		}


		/// <summary>
		/// Unit returned for the offset: Volts for VOLTAGE, mA for CURRENT and CHLORINE, and null
		/// for TRANSDUCER and NO_SENSOR, so callers must handle null. For example, the
		/// Current_4_20mA preset has zero offset 4 and reports mA here.
		/// </summary>
		public DataUnit OffsetMeasurement
		{
			get 
			{
				AnalogueSensorType.AnalogueType type = ((AnalogueSensorType)this.m_objSensorType).SensorType;
				switch (type)
				{
                    case AnalogueSensorType.AnalogueType.VOLTAGE:
						return DataUnits.LookUp(DataUnitsEnum.Volts);
                    case AnalogueSensorType.AnalogueType.CURRENT:
                    case AnalogueSensorType.AnalogueType.CHLORINE:
						return DataUnits.LookUp(DataUnitsEnum.mA);
				}
				return null;
			}
		}

		public float ZeroOffset
		{
			get { return m_ZeroOffset; }
		}

		#endregion
	}
	#endregion
	#region Analogue Sensors Class

	public class AnalogueSensors : Sensors
	{
		#region Constructors
		/// <summary>
		/// Preset indexes passed to LookUp and stored as each preset's index; the trailing hex
		/// comments repeat the same numbers.
		/// </summary>
		public const int Transducer_10Bar = 0;     //0x0000
		public const int Transducer_150mBar = 1;   //0x0001    
		public const int Transducer_350mBar = 2;   //0x0002    
		public const int Transducer_1Bar = 3;      //0x0003    
		public const int Transducer_3Bar = 4;      //0x0004    
		public const int Transducer_5Bar = 5;      //0x0005    
		public const int Transducer_7Bar = 6;      //0x0006    
		public const int Transducer_16Bar = 7;     //0x0007    
		public const int Transducer_20Bar = 8;     //0x0008    
		public const int Voltage_2Vmax = 9;        //0x0009    
		public const int Voltage_5Vmax = 10;       //0x000a    
		public const int Voltage_10Vmax = 11;       //0x000b
		public const int Current_0_10mA = 12;       //0x000c
		public const int Current_4_20mA = 13;       //0x000d
		public const int Transducer_25Bar = 14;       //0x000e
		public const int Transducer_60Bar = 15;       //0x000f

		private const int PrimeCense_1ptChlorine = 16;
		private const int PrimeCense_2ptChlorine = 17;

		/// <summary>
		/// Index 18 has no constant, so no preset with that index is built here.
		/// </summary>
		public const int Transducer_30Bar = 19;
		public const int Transducer_2Bar = 20;     //0x0014    
		public const int Transducer_75mBar = 21;   //0x0015    
		public const int Transducer_700mBar = 22;   //0x0016    
		public const int Transducer_1_5Bar = 23;      //0x0017    
		public const int Transducer_3_5Bar = 24;      //0x0018    
		/// <summary>
		/// Kept private and given no preset of its own; LookUp redirects it to Transducer_10Bar.
		/// </summary>
		private const int Transducer_10Bar2 = 25;      //0x0019
		public const int Transducer_35mBar = 26;	// 0x001a

		/// <summary>
		/// Preset table that the constructor adds to the collection. The array is not in index
		/// order (Transducer_30Bar follows Transducer_60Bar); the constructor sorts the collection
		/// after adding the presets. Transducers all use zero offset -1, while voltage and current
		/// presets use span 100 and their own sensitivity and offset.
		/// </summary>
		private object[] m_SensorSettings = new object[]
			{
				new AnalogueSensor(Transducer_10Bar, 
								   XiLogRes.GetResourceString("sr10BarTrans"), 
				                   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 10, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_150mBar, 
								   XiLogRes.GetResourceString("sr150mBarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, (0.15f), 50, -1, LoggingFunctionEnum.PeriodAverage ),
				new AnalogueSensor(Transducer_350mBar, 
								   XiLogRes.GetResourceString("sr350mBarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, (0.35f), 100, -1, LoggingFunctionEnum.PeriodAverage ),
				new AnalogueSensor(Transducer_1Bar, 
								   XiLogRes.GetResourceString("sr1BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 1, 100, -1, LoggingFunctionEnum.PeriodAverage ),
				new AnalogueSensor(Transducer_3Bar, 
								   XiLogRes.GetResourceString("sr3BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 3, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_5Bar, 
								   XiLogRes.GetResourceString("sr5BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 5, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_7Bar, 
								   XiLogRes.GetResourceString("sr7BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 7, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_16Bar, 
								   XiLogRes.GetResourceString("sr16BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 16, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_20Bar, 
								   XiLogRes.GetResourceString("sr20BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 20, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Voltage_2Vmax, 
								   XiLogRes.GetResourceString("sr2VoltMax"), 
								   AnalogueSensorType.AnalogueType.VOLTAGE,
								   0, 100, 1, 0, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Voltage_5Vmax, 
								   XiLogRes.GetResourceString("sr5VoltMax"), 
								   AnalogueSensorType.AnalogueType.VOLTAGE,
								   0, 100, 69.8F, 0, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Voltage_10Vmax, 
								   XiLogRes.GetResourceString("sr10VoltMax"), 
								   AnalogueSensorType.AnalogueType.VOLTAGE,
								   0, 100, 187, 0, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Current_0_10mA, 
								   XiLogRes.GetResourceString("srCurrent0to10ma"), 
								   AnalogueSensorType.AnalogueType.CURRENT,
								   0, 100, 10, 0, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Current_4_20mA, 
								  XiLogRes.GetResourceString("srCurrent4to20ma"), 
								   AnalogueSensorType.AnalogueType.CURRENT,
								   0, 100, 20, 4, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_25Bar, 
								   XiLogRes.GetResourceString("sr25BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 25, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_60Bar, 
								   XiLogRes.GetResourceString("sr60BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 60, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_30Bar, 
								   XiLogRes.GetResourceString("sr30BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 30, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_2Bar, 
								   XiLogRes.GetResourceString("sr2BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 2, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_75mBar, 
								   XiLogRes.GetResourceString("sr75mBarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, (0.075f), 50, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_700mBar, 
								   XiLogRes.GetResourceString("sr700mBarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, (0.7f), 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_1_5Bar, 
								   XiLogRes.GetResourceString("sr1.5BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 1.5f, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_3_5Bar, 
								   XiLogRes.GetResourceString("sr3.5BarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, 3.5f, 100, -1, LoggingFunctionEnum.YearlyMinMax ),
				new AnalogueSensor(Transducer_35mBar, 
								   XiLogRes.GetResourceString("35mBarTrans"), 
								   AnalogueSensorType.AnalogueType.TRANSDUCER,
								   0, (0.035f), 100, -1, LoggingFunctionEnum.YearlyMinMax )
			};

		/// <summary>
		/// Runs once, from the static field initializer below. The NO_SENSOR placeholder is added
		/// first, then every preset in array order, and Sort runs only after all of them are in.
		/// </summary>
		private AnalogueSensors()
		{
			Add(new AnalogueSensor());  // Add the "No Sensor" data type
			for (int i = 0; i < m_SensorSettings.Length; i++)
				Add((Sensor)m_SensorSettings[i]);
			Sort(m_Sensors);
		}

		// All access to the 'Singleton'
		static AnalogueSensors m_Instance = new AnalogueSensors();
		/// <summary>
		/// Because m_Instance is set by a static field initializer, the collection is built before
		/// any code can read it through this property.
		/// </summary>
		public static AnalogueSensors Instance
		{
			get
			{
				return m_Instance;
			}
		}
		#endregion
		#region Sensors Methods
		// return the sensor from m_SensorSettings where the index matches
		// This is overridden here to cope with the old 10 bar sensor
		public override Sensor LookUp(int index)
		{
			// Example: LookUp(25) becomes LookUp(0), so an input carrying the older 10 bar index
			// gets the Transducer_10Bar preset; every other index passes through unchanged.
			if (index == Transducer_10Bar2) 
				index = Transducer_10Bar;
			return base.LookUp(index);
		}
		#endregion
	}
	#endregion  
	#region Analogue Sensor Type Class

	public class AnalogueSensorType : BaseSensorType
	{
		#region Analogue Sensor Type Enum
		/// <summary>
		/// These numbers are what Value() returns and what AnalogueSensorTypes.LookUp(int) matches,
		/// so renumbering them changes both.
		/// </summary>
		public enum AnalogueType
		{
			NO_SENSOR = 0,
			TRANSDUCER = 1,
			VOLTAGE = 2,
			CURRENT = 3,
            CHLORINE = 4,
		}
		#endregion

		
		AnalogueSensorType.AnalogueType m_enSensorType;

		#region Constructors
		public AnalogueSensorType(AnalogueSensorType.AnalogueType a_enTypeA)
		{
			m_enSensorType = a_enTypeA;
		}
		#endregion
		#region Property Accessors
		public AnalogueSensorType.AnalogueType SensorType { get { return m_enSensorType; } }
		#endregion
		#region Public Methods
		/// <summary>
		/// Sets IsDirty even when the new type equals the old one.
		/// </summary>
		public void Copy(AnalogueSensorType rhs)
		{
			m_enSensorType = rhs.m_enSensorType;
			IsDirty = true;
		}

		#endregion
		#region Base Sensor Type Overides
		public override string ToString()
		{
			return NameEx();
		}
		/// <summary>
		/// Returns the value of the object as an integer
		/// </summary>
		/// <returns></returns>
		public override int Value()
		{
			return (int)m_enSensorType;
		}
		/// <summary>
		/// Returns the object as an extended name
		/// </summary>
		/// <returns></returns>
		public override string NameEx()
		{
			// Looks up a resource keyed by the enum name; a null or empty result falls back to the
			// bare name, for example "VOLTAGE".
			string res = XiLogLogger.GetResourceString(m_enSensorType.ToString());
			if (res == null)
				return m_enSensorType.ToString();
			if (res.Length == 0) 
				return m_enSensorType.ToString();
			return res;
		}
      
		public override void Copy(BaseSensorType rhs)
		{
			Copy(rhs as AnalogueSensorType);
		}

		#endregion
    }

	#endregion  
	#region Analogue Sensor Type Collection Class
	/// <summary>
	/// Collection of type objects, one per AnalogueType value (five in all), built in ascending
	/// enum order.
	/// </summary>
	public class AnalogueSensorTypes : System.Collections.IEnumerable
	{
		System.Collections.ArrayList m_SensorsTypes = new System.Collections.ArrayList();
		public AnalogueSensorTypes()
		{
			foreach (AnalogueSensorType.AnalogueType enType
				in Enum.GetValues(typeof(AnalogueSensorType.AnalogueType)))
			{
				m_SensorsTypes.Add(new AnalogueSensorType(enType));
			}
        }

		#region Externally Available Methods
		/// <summary>
		/// Returns a sensorType which matches the first item in the
		/// collections whose type equals the passed type.
		/// </summary>
		/// <param name="type">Type to search for</param>
		/// <returns>The first item matching</returns>
		public static AnalogueSensorType LookUp(AnalogueSensorType.AnalogueType type)
		{
            // Each static LookUp builds a new collection, so every call returns a fresh
            // AnalogueSensorType whose changes no other caller sees; no match returns null.
            foreach (AnalogueSensorType sensor in new AnalogueSensorTypes())
				if (sensor.SensorType == type)
					return sensor;
			return null;
		}

		/// <summary>
		/// Returns a sensorType which matches the first item in the
		/// collections whose value equals the passed type.
		/// </summary>
		/// <param name="type">Type value to search for</param>
		/// <returns>The first item matching</returns>
		public static AnalogueSensorType LookUp(int type)
		{
            // Matches on the integer from Value(); LookUp(3) returns the CURRENT type and
            // LookUp(9) returns null.
            foreach (AnalogueSensorType sensor in new AnalogueSensorTypes())
				if (sensor.Value() == type)
					return sensor;
			return null;
		}

		/// <summary>
		/// Returns a sensorType which matches the first item in the
		/// collections whose name equals the passed typeName.
		/// </summary>
		/// <param name="type">Type name to search for</param>
		/// <returns>The first item matching</returns>
		public static AnalogueSensorType LookUp(string type)
		{
            // Compares against the enum name, case-sensitively, not the translated NameEx text, so
            // "CURRENT" matches but "current" does not.
            foreach (AnalogueSensorType sensor in new AnalogueSensorTypes())
				if (sensor.SensorType.ToString() == type)
					return sensor;
			return null;
		}
		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Enumerator(this.m_SensorsTypes);
		}
		#endregion
	}
	#endregion
}
