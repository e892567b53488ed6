/*
 * Abstract base for a sensor definition holding its index, name, sensor type and default logging
 * function; derived classes supply Copy, the custom flag and name translation.
 */
using System;
using DalleRex.CommonData;
using Valmebex.Logger.XiLog.HW.Utilities;

namespace Valmebex.Logger.XiLog.HW.Sensors
{
	public abstract class Sensor
	{
		protected BaseSensorType m_objSensorType;

		private string		m_strName = "";
		private bool		m_blnDirty;
		private LoggingFunctionEnum m_enLoggingFunction = LoggingFunctionEnum.FLOW;

		protected int		m_intIndex;

		protected Sensor()
		{	
		}

		public abstract void Copy(Sensor sensorToCopy);

		public Sensor(int a_intIndex, string a_strName, LoggingFunctionEnum a_enLoggingFunction)
		{
			// TranslateSensorName is virtual and called here, so a derived override runs before
			// the derived constructor body has set its own fields.
			m_strName = TranslateSensorName( a_intIndex, a_strName );
			m_intIndex = a_intIndex;
			m_enLoggingFunction = a_enLoggingFunction;
		}

		public LoggingFunctionEnum DefLoggingFunction
		{
			get {return m_enLoggingFunction;}
			set {m_enLoggingFunction = value;}
		}

		public string Name
		{
			get	{return m_strName;}
			set	{m_strName = value;}
		}

		internal bool IsDirty
		{
			get	{return m_blnDirty;}
			set	{m_blnDirty = value;}
		}


		public int Index
		{
			get {return m_intIndex;}
			set	{m_intIndex = value;}
		}


		public BaseSensorType SensorType
		{
			get	{return m_objSensorType;}
			set
			{
				m_objSensorType = value;
			}
		}


		public bool IsCustom
		{
			get { return GetCustom(); }
		}

		protected virtual bool GetCustom()
		{
			return false;
		}

		protected virtual string TranslateSensorName( int index, string strCurrentName )
		{
			return strCurrentName;
		}

		public override string ToString()
		{
			return m_strName;
		}

		#region Copy

		protected void BaseCopy(Sensor sensorToCopy) 
		{
			m_intIndex = sensorToCopy.Index;
			m_strName = sensorToCopy.Name;
			// The sensor type is copied into the existing object, so m_objSensorType must already
			// be set on this sensor or the call throws; the name is copied as is, without
			// translation.
			m_objSensorType.Copy(sensorToCopy.m_objSensorType);
			m_enLoggingFunction = sensorToCopy.DefLoggingFunction;
			this.IsDirty = true;
		}

		#endregion

		#region GetDataUnits

		/// <summary>
		/// Units follow the logging function, so changing DefLoggingFunction changes what this
		/// returns.
		/// </summary>
		public virtual DataUnit[] GetDataUnits()
		{
			return DataUnits.GetDataUnits(m_enLoggingFunction);
		}

		#endregion

	}
}
