/*
 * Wraps one DigitalType value and a rain flag as a BaseSensorType, giving display text from
 * resources and its number through Value().
 */
using System;

namespace Valmebex.Logger.XiLog.HW.Sensors
{
	public class DigitalSensorType : BaseSensorType
	{
		public enum DigitalType 
			{
				NO_SENSOR = 0,
				SENSOR_TYPE_1 = 1,
				SENSOR_TYPE_2 = 2,
				SENSOR_TYPE_3 = 3,
				SENSOR_TYPE_4 = 4,
				SENSOR_TYPE_6 = 6,
				SENSOR_TYPE_8 = 8,
				SENSOR_TYPE_9 = 9,
				SENSOR_TYPE_10=10
			};

		private DigitalType		m_SensorType;
		private bool m_bIsRainType;

        public DigitalSensorType( DigitalType t, bool bIsRainType)
            : this(t)
        {
			m_bIsRainType = bIsRainType;
		}

		public DigitalSensorType(DigitalType t) 
		{
			m_SensorType = t;
		}

		public bool IsRainType
		{
			get
			{
				return m_bIsRainType;
			}
		}

		public override String ToString()
		{
			// The enum member name is the resource key, and an empty result falls back to that
			// name; for example, SENSOR_TYPE_2 with no resource text is shown as SENSOR_TYPE_2.
			string name = XiLogLogger.GetResourceString(m_SensorType.ToString());

			if (name.Length > 0)
			{
				return name;
			}
			else
			{
				return m_SensorType.ToString();
			}
		}

		public override string NameEx()
		{
			return m_SensorType.ToString();
		}

		public DigitalType	SensorType
		{
			get
			{
				return m_SensorType;
			}
		}

		public override int Value()
		{
			return (int) m_SensorType;
		}

		public override void Copy(BaseSensorType rhs) 
		{
			Copy( rhs as DigitalSensorType );
		}

		public void Copy(DigitalSensorType rhs) 
		{
			// Copies both fields and marks this instance dirty through the inherited flag.
			m_SensorType = rhs.m_SensorType;
			this.IsDirty = true;
			m_bIsRainType = rhs.m_bIsRainType;
		}
	
	}
}
