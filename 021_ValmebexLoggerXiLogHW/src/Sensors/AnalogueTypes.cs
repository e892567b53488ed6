namespace Valmebex.Logger.XiLog.HW.Sensors
{
    #region Base Sensor Type Class

	/// <summary>
	/// Common shape of a sensor type: a display name, a stored integer value, and copying between
	/// instances of the same kind.
	/// </summary>
	public abstract class BaseSensorType
	{
		#region Constructors
		/// <summary>
		/// Abstract constructor so that there can be no creation of this type.
		/// </summary>
		protected BaseSensorType() { }
		#endregion
		#region Definition part. MUST be overridden.

		public abstract string NameEx();
		public abstract int Value();
		public abstract void   Copy(BaseSensorType rhs);
		#endregion
		#region Property Accessors
		public string Name { get { return NameEx(); } }

		bool m_blnDirty = false;
		/// <summary>
		/// Set by the typed Copy methods so that later code can tell the type was changed.
		/// </summary>
		internal bool IsDirty { get { return m_blnDirty; } set { m_blnDirty = value; } }

		#endregion
	}
	#endregion
    #region Digital Sensor Class

	/// <summary>
	/// A pulse input with optional aux power, a voltage doubler and up to 7 calibration factors; a
	/// zero entry means that slot is unused.
	/// </summary>
	public class DigitalSensor : Sensor
	{
		private bool m_blnAuxPower = false;
		private bool m_blnVoltageDoubler = false;
		private float[] m_fltFCAL = new float[7];
		private float m_fltDefaultFCal = 0f;


		public bool IsCombinationMeter
		{
			get { return (Index == DigitalSensors.CombinationMeter || Index == DigitalSensors.KentCombinationMeter); }
		}

		public bool IsRangeGauge
		{
			get { return (Index == DigitalSensors.RainGauge); }
        }

		protected override bool GetCustom()
		{
			return (Index == DigitalSensors.Custom);
		}

		#region Property Accessors
		public bool AuxPower
		{
			get { return m_blnAuxPower; }
			set { m_blnAuxPower = value; }
		}
		public bool VoltageDoubler
		{
			get { return m_blnVoltageDoubler; }
			set { m_blnVoltageDoubler = value; }
		}
		public float[] FCals
		{
			get { return GetFCALS(); }
			// The array is stored by reference and its length is not checked. Copy afterwards
			// loops over this array's length, so slots past the source's length are zeroed and a
			// shorter one copies only part of it.
			set	{ m_fltFCAL = value; }
		}
		public float DefaultFCal
		{
			get { return m_fltDefaultFCal; }
			set	{ m_fltDefaultFCal = value; }
		}
        #endregion

        #region Constructors

		public DigitalSensor() : this( 
			DigitalSensors.No_Sensor, 
			XiLogRes.GetResourceString("NO_SENSOR"), 
			DigitalSensorType.DigitalType.NO_SENSOR, 
			false, false, new float[7],  0, DalleRex.CommonData.LoggingFunctionEnum.None)
		{
		}

		public DigitalSensor( int sensorIndex ) : this()
		{
			Copy( DigitalSensors.Instance.LookUp( sensorIndex ) );
		}

		public DigitalSensor( int a_intIndex, 
			string a_strName, 
			DigitalSensorType.DigitalType a_enSensorType,
			bool a_blnAuxPower,
			bool a_blnVoltage,
			float[] a_fltFCal,
			float a_fltDefault) : this( a_intIndex, a_strName, a_enSensorType, a_blnAuxPower, a_blnVoltage, a_fltFCal, a_fltDefault, DalleRex.CommonData.LoggingFunctionEnum.PeriodTotal )
		{
		}

		public DigitalSensor( int a_intIndex, 
			string a_strName, 
			DigitalSensorType.DigitalType a_enSensorType,
			bool a_blnAuxPower,
			bool a_blnVoltage,
			float[] a_fltFCal,
			float a_fltDefault, 
			DalleRex.CommonData.LoggingFunctionEnum a_enDefLogging ) : base(a_intIndex, a_strName, a_enDefLogging)
		{
			this.m_objSensorType = new DigitalSensorType(a_enSensorType);
			this.m_blnAuxPower = a_blnAuxPower;
			this.m_blnVoltageDoubler = a_blnVoltage;
			// The array is cloned so the caller's array, such as a shared table entry, is not
			// changed through this sensor.
			this.m_fltFCAL = (float[])a_fltFCal.Clone();
            this.m_fltDefaultFCal = a_fltDefault;
		}

		#endregion

		protected override string TranslateSensorName( int index, string strCurrentName)
		{
			if ( index == DigitalSensors.GeneralContactClosure)
				return XiLogRes.GetResourceString("srGeneralContactClosure");

			if ( index == DigitalSensors.Kent4000ReedSwitch)
				return XiLogRes.GetResourceString("srKent4000ReedSwitch");

			if ( index == DigitalSensors.KentCombinationMeter )
				return XiLogRes.GetResourceString("srKentCombinationMeter");

			if ( index == DigitalSensors.CombinationMeter )
				return XiLogRes.GetResourceString("srCombinationMeter");

			if ( index == DigitalSensors.InvensysHRIPulseUnit )
				return XiLogRes.GetResourceString("srInvensysHRIPulseUnit");

			if ( index == DigitalSensors.RainGauge )
				return XiLogRes.GetResourceString("srRainGauge");

			if ( index == DigitalSensors.Custom )
				return XiLogRes.GetResourceString("srCustom");

			return strCurrentName;
		}

		#region Base Sensor Type Overrides
		/// <summary>
		/// Copy the values of this sensor type into this instance.
		/// </summary>
		/// <param name="a_objSensor">Object from which to copy from.</param>
		public override void Copy(Sensor a_objSensor)
		{
			DigitalSensor objSensor = a_objSensor as DigitalSensor;
			if (objSensor != null)
			{
				BaseCopy(a_objSensor);
				this.m_blnAuxPower = objSensor.m_blnAuxPower;
				this.m_blnVoltageDoubler = objSensor.m_blnVoltageDoubler;
				// Copies element by element into the existing array rather than sharing the source
				// array; slots past the end of the source array are set to zero (unused).
				for (int i = 0; i < this.m_fltFCAL.Length; i++)
					this.m_fltFCAL[i] = i < objSensor.m_fltFCAL.Length ? objSensor.m_fltFCAL[i] : 0f;
				this.m_fltDefaultFCal = objSensor.m_fltDefaultFCal;
			}
		}
		#endregion

		#region Private functions

		/// <summary>
		/// Returns an array of FCALS used by this class
		/// </summary>
		/// <returns></returns>
		private float[] GetFCALS()
		{
			// collect the distinct FCALS
			System.Collections.Hashtable hTable = new System.Collections.Hashtable();

			// take the FCALS that have been set and add them to a list
			foreach (float f in m_fltFCAL)
			{
				// Using the value as the key drops duplicates, so {2, 2, 0, 5} gives {2, 5}. The
				// Hashtable gives no order, so the result is not in slot order.
				if ( f != 0) hTable[f] = f;
			}

			// make an array of the right size
			float[] Values = new float[hTable.Count];

			int i = 0;
			foreach (System.Collections.DictionaryEntry de in hTable)
				Values[i++] = (float)de.Value;
			
            return Values;
		}

		#endregion
	}
	#endregion
}
