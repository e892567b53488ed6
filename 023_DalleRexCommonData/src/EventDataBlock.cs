using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>The kinds of event a logger channel records.</summary>
	public enum EventDataBlockTypes
	{
		None,
		Fault,
		/// <summary>Pulses counted (each of UnitsPerPulse of Units, as a meter's volume).</summary>
		PulseCount,
		/// <summary>A state (0 off, 1 on) that holds from each event to the next.</summary>
		BinaryStatus,
		/// <summary>Events that happen at a time and have no duration.</summary>
		BinaryEvent,
		BinaryStatus2,
		BinaryStatusLow,
		BinaryStatusHigh
	}

	/// <summary>
	/// The events of one kind on one channel of a logger, in time order: each a time and a value (pulses counted
	/// since the last event, or the new state).
	/// </summary>
	[Serializable]
	public class EventDataBlock
	{
		//----------------------------------------------------------------
		private EventDataBlockTypes m_eType;
		private string m_sChannel;
		private DataUnitsEnum m_eUnits = DataUnitsEnum.Litres;
		private double m_dUnitsPerPulse = 1.0;
		private List<KeyValuePair<DateTime, double>> m_objEvents = new List<KeyValuePair<DateTime, double>>();

		//----------------------------------------------------------------
		public EventDataBlock(EventDataBlockTypes a_eType, string a_sChannel)
		{
			m_eType = a_eType;
			m_sChannel = a_sChannel;
		}

		//----------------------------------------------------------------
		public EventDataBlockTypes Type { get { return m_eType; } }
		public string Channel { get { return m_sChannel; } }
		/// <summary>The units of the volume one pulse stands for.</summary>
		public DataUnitsEnum Units { get { return m_eUnits; } set { m_eUnits = value; } }
		public double UnitsPerPulse { get { return m_dUnitsPerPulse; } set { m_dUnitsPerPulse = value; } }
		/// <summary>The events (time, value), in time order.</summary>
		public List<KeyValuePair<DateTime, double>> Events { get { return m_objEvents; } }
	}
}
