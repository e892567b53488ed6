/*
 * Builds the one shared catalogue of digital sensors: a table of preset DigitalSensor entries
 * keyed by the index constants declared at the top, sorted by name, then a default-constructed
 * DigitalSensor and a resource-named custom sensor at index Custom. The private constructor runs
 * once, from the static initializer of m_Instance, and callers reach the catalogue only through
 * Instance. They then use the inherited LookUp methods by index or name, or enumerate it. All
 * entries go through the inherited Add, so each one is also registered in the index and name
 * lookup tables.
 */
using System;

namespace Valmebex.Logger.XiLog.HW.Sensors
{
	public class DigitalSensors : Sensors
	{
		#region Member variables

		/// <summary>
		/// These numbers are the Index keys used by LookUp(int), not list positions, and the
		/// sequence has gaps (20 jumps to 27, 33 to 35, 38 to 98).
		/// </summary>
		public static readonly int GeneralContactClosure = 0;
		public static readonly int KentPSM = 1;
		public static readonly int KentMSM = 2;
		public static readonly int KentLRP_PU10 = 3;
		public static readonly int Kent4000ReedSwitch = 4;
		public static readonly int KentHRP_PU100 = 5;
		public static readonly int KentBPG20 = 6;
		public static readonly int Socam_MeineckeOPTO06 = 7;
		public static readonly int SchlumbergerModelTLOS = 8;
		public static readonly int Aquamag = 9;
		public static readonly int Aquaprobe = 10;
		public static readonly int Magmaster = 11;
		public static readonly int Socam_MeineckeK01 = 12;
		public static readonly int Socam_MeineckeK505R = 13;
		public static readonly int Socam_MeineckeK510 = 14;
		public static readonly int Socam_MeineckeR02_2 = 15;
		public static readonly int SchlumbergerModelS = 16;
		public static readonly int Socam_MeineckeRD022 = 17;
		public static readonly int Socam_MeineckeOD06 = 18;
		public static readonly int SchlumbergerCybleHF = 19;
		public static readonly int SchlumbergerCybleLF = 20;
		public static readonly int KentCombinationMeter = 27;
		public static readonly int CombinationMeter = 28;
		public static readonly int RadcomPD100 = 29;
		public static readonly int Aquamaster = 30;
		public static readonly int Socam_MeineckeOD07_24V = 31;
		public static readonly int InvensysHRIPulseUnit = 32;
		public static readonly int RainGauge = 33;
		public static readonly int SiemensMagMeter = 35;
		public static readonly int PrimeProbe2 = 36;
		public static readonly int Kent_PR7 = 37;
		public static readonly int PrimeMag = 38;
		public static readonly int No_Sensor = 98;
		/// <summary>
		/// Custom is given to the sensor built in CreateCustomSensor, not to any table row.
		/// </summary>
		public static readonly int Custom = 99;

		/// <summary>
		/// Static initializers run in textual order, so this must stay after the index constants;
		/// declared earlier, the constructor would read them all as 0 while building the table.
		/// </summary>
		private static DigitalSensors m_Instance = new DigitalSensors();

		#endregion

		#region Default Sensor Settings

		/// <summary>
		/// Each row passes an index constant, a display name, a DigitalType, two flags, a
		/// seven-element float array and the value 10. Rows that end in a LoggingFunctionEnum set
		/// FLOW or RAIN explicitly, and the rest leave it to the DigitalSensor constructor. Rows
		/// are held as object[] and cast back to Sensor when added.
		/// </summary>
		private object[] m_SensorSettings = new object[]
			{
				new DigitalSensor(GeneralContactClosure, "General Contact Closure", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {0.5f, 1, 5, 10, 50, 100, 0}, 10),
				new DigitalSensor(KentPSM, "Kent PSM", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {0.5f, 5, 50, 0, 0, 0, 0}, 10),
				new DigitalSensor(KentMSM, "Kent MSM", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {1, 10, 0, 0, 0, 0, 0}, 10),
				new DigitalSensor(KentLRP_PU10, "Kent LRP/PU10", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(Kent4000ReedSwitch, "Kent 4000 Reed Switch", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {100, 0, 0, 0, 0, 0, 0}, 10),
				new DigitalSensor(KentHRP_PU100, "Kent HRP/PU100", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					true, new float[] {0.1f, 1, 10, 0, 0, 0, 0}, 10),
				new DigitalSensor(KentBPG20, "Kent BPG20", DigitalSensorType.DigitalType.SENSOR_TYPE_8, true, 
					false, new float[] {1, 0, 0, 0, 0, 0, 0}, 10),
				new DigitalSensor(Socam_MeineckeOPTO06, "Socam/Meinecke OPTO06", DigitalSensorType.DigitalType.SENSOR_TYPE_1, true, 
					false, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(SchlumbergerModelTLOS, "Schlumberger Model TLOS", DigitalSensorType.DigitalType.SENSOR_TYPE_1, true, 
					false, new float[] {0.01f, 0.05f, 0.1f, 0, 2, 10, 100}, 10),
				new DigitalSensor(Aquamag, "Aquamag", DigitalSensorType.DigitalType.SENSOR_TYPE_2, false, 
					true, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(Aquaprobe, "Aquaprobe", DigitalSensorType.DigitalType.SENSOR_TYPE_2, false, 
					true, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(Magmaster, "Magmaster", DigitalSensorType.DigitalType.SENSOR_TYPE_2, false, 
					true, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(Socam_MeineckeK01, "Socam/Meinecke K01", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {100, 1000, 10000, 0, 0, 0, 0}, 10),
				new DigitalSensor(Socam_MeineckeK505R, "Socam/Meinecke K505R", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {0.5f, 5, 0, 0, 0, 0, 0}, 10),
				new DigitalSensor(Socam_MeineckeK510, "Socam/Meinecke K510", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {0.5f, 1, 5, 10, 100, 1000, 0}, 10),
				new DigitalSensor(Socam_MeineckeR02_2, "Socam/Meinecke R02.2", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {100, 1000, 10000, 0, 0, 0, 0}, 10),
				new DigitalSensor(SchlumbergerModelS, "Schlumberger Model S", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {1, 10, 100, 1000, 10000, 0, 0}, 10),
				new DigitalSensor(Socam_MeineckeRD022, "Socam/Meinecke RD022", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {100, 1000, 10000, 0, 0, 0, 0}, 10),
				new DigitalSensor(Socam_MeineckeOD06, "Socam/Meinecke OD06", DigitalSensorType.DigitalType.SENSOR_TYPE_1, true, 
					false, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(SchlumbergerCybleHF, "Schlumberger Cyble HF (5 wire)", DigitalSensorType.DigitalType.SENSOR_TYPE_8, true, 
					false, new float[] {0.1f, 1, 10, 100, 1000, 0, 0}, 10),
				new DigitalSensor(SchlumbergerCybleLF, "Schlumberger Cyble LF (2&3 wire)", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false, 
					false, new float[] {0.25f, 2.5f, 25, 250, 2500, 0, 0}, 10),
				new DigitalSensor(KentCombinationMeter, "Kent Combination Meter", DigitalSensorType.DigitalType.SENSOR_TYPE_6, false, 
					true, new float[] {0.1f, 1, 10, 100, 0, 0, 0}, 10, DalleRex.CommonData.LoggingFunctionEnum.FLOW),
				new DigitalSensor(CombinationMeter, "Combination Meter", DigitalSensorType.DigitalType.SENSOR_TYPE_2, true, 
					false, new float[] {0.1f, 1, 10, 100, 0, 0, 0}, 10, DalleRex.CommonData.LoggingFunctionEnum.FLOW),	
				new DigitalSensor(RadcomPD100, "Radcom PD100", DigitalSensorType.DigitalType.SENSOR_TYPE_1, true, 
					false, new float[] {0.1f, 1, 10, 0, 0, 0, 0}, 10),
				new DigitalSensor(Aquamaster, "Aquamaster", DigitalSensorType.DigitalType.SENSOR_TYPE_2, false, 
					true, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(Socam_MeineckeOD07_24V, "Socam/Meinecke OD 07-24V", DigitalSensorType.DigitalType.SENSOR_TYPE_2, true, 
					false, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(InvensysHRIPulseUnit, "Invensys HRI Pulse Unit", DigitalSensorType.DigitalType.SENSOR_TYPE_1, true,
					false, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(RainGauge, "Rain Gauge", DigitalSensorType.DigitalType.SENSOR_TYPE_1, false,
					false, new float[] {0.1f, 0.2f, 0.5f, 0, 0, 0, 0}, 10, DalleRex.CommonData.LoggingFunctionEnum.RAIN),
				new DigitalSensor(SiemensMagMeter, "Siemens Mag Meter", DigitalSensorType.DigitalType.SENSOR_TYPE_2, false,
					true, new float[] {1, 10, 100, 1000, 0, 0, 0}, 10),
				new DigitalSensor(PrimeProbe2, "PrimeProbe 2/3", DigitalSensorType.DigitalType.SENSOR_TYPE_2, false,
					true, new float[] {1, 10, 100, 0, 0, 0, 0}, 10),
				new DigitalSensor(Kent_PR7, "Kent PR7", DigitalSensorType.DigitalType.SENSOR_TYPE_8, true,
					false, new float[] {1, 0, 0, 0, 0, 0, 0}, 10),
				new DigitalSensor(PrimeMag, "PrimeMag", DigitalSensorType.DigitalType.SENSOR_TYPE_2, false, 
					true, new float[] {1, 10, 100, 0, 0, 0, 0}, 10)
			};

		#endregion

		#region Constructor / Destructor

		private DigitalSensors()
		{
			// Rows are added in table order first, so both lookup tables are filled before
			// sorting; sorting only reorders m_Sensors.
			for (int i=0 ; i<m_SensorSettings.Length ; i++)
			{
				Add((Sensor) m_SensorSettings[i]);
			}

			// Only the table rows are sorted; the default sensor and then the custom sensor are
			// appended afterwards, so they end up as the last two entries in that order.
			Sort(m_Sensors);
            // Whatever Index and Name the parameterless DigitalSensor carries, Add registers them
            // too, and a clash with an earlier key replaces that lookup entry.
            Add(new DigitalSensor());
			CreateCustomSensor();
		}

		#endregion

		#region Instance

		/// <summary>
		/// Returns the single instance created at type initialization; no new catalogue is built
		/// per call.
		/// </summary>
		public static DigitalSensors Instance
		{
			get
			{
				return m_Instance;
			}
		}

		#endregion

		#region CreateCustomSensor

		private void CreateCustomSensor()
		{
			// The custom sensor is set up through properties rather than the table constructor: a
			// resource-supplied name, FLOW logging, index 99, an FCals array of seven values and
			// DefaultFCal 10.
			DigitalSensor custom = new DigitalSensor();

			// Name is set before Add, so the name lookup is keyed by the resource text, and a
			// different translation changes the key LookUp(string) needs.
			custom.Name = XiLogRes.GetResourceString("srCustom");
			custom.DefLoggingFunction = DalleRex.CommonData.LoggingFunctionEnum.FLOW;
			custom.Index = Custom;
			custom.DefaultFCal = 10;
			custom.FCals = new float[] {1, 10, 100, 0, 0, 0, 0};

			Add(custom);
		}

		#endregion
	}
}
