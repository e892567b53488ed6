using System;
using System.Collections;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The events logged at a site (alarms, system events), in time order.
	/// </summary>
	[Serializable]
	public class EventData
	{
		//----------------------------------------------------------------
		private string m_sSiteName = "";
		private ArrayList m_objEvents;
		private List<EventDataBlock> m_objEventDataBlocks = new List<EventDataBlock>();

		//----------------------------------------------------------------
		public EventData(ArrayList a_objEvents)
		{
			m_objEvents = a_objEvents;
		}

		//----------------------------------------------------------------
		public string SiteName
		{
			get { return m_sSiteName; }
			set { m_sSiteName = value; }
		}

		//----------------------------------------------------------------
		public ArrayList Events
		{
			get { return m_objEvents; }
		}

		//----------------------------------------------------------------
		/// <summary>The events of the channels, one block per kind and channel.</summary>
		public List<EventDataBlock> EventDataBlocks
		{
			get { return m_objEventDataBlocks; }
		}

		//----------------------------------------------------------------
		/// <summary>The block of that kind and channel, or null.</summary>
		public EventDataBlock GetEventDataBlock(EventDataBlockTypes a_eType, string a_sChannel)
		{
			foreach (EventDataBlock objBlock in m_objEventDataBlocks)
			{
				if (objBlock.Type == a_eType && objBlock.Channel == a_sChannel)
				{
					return objBlock;
				}
			}
			return null;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The events of the block as they are, each a reading at its own time (a block of one reading at a one-second
		/// interval): pulses for pulse counts, the state (0 or 1) for the others.
		/// </summary>
		public LoggingFunction CreateNonDerivedLoggingFunction(EventDataBlock a_objBlock)
		{
			bool bPulses = a_objBlock.Type == EventDataBlockTypes.PulseCount;
			LoggingFunction objFunction = new LoggingFunction(GetName(a_objBlock), m_sSiteName, bPulses ? LoggingFunctionEnum.Event : LoggingFunctionEnum.StateRange,
				ReadingsTypeEnum.Instant, bPulses ? DataUnitsEnum.Pulses : DataUnitsEnum.IVALUE, TimeSpan.FromSeconds(1));
			objFunction.DerivedEventDataBlock = a_objBlock;
			objFunction.DerivedDataOrigin = this;
			foreach (KeyValuePair<DateTime, double> objEvent in a_objBlock.Events)
			{
				objFunction.AddLoggedDataBlock(objEvent.Key, new double[] { objEvent.Value }, objFunction.DataUnits.DataUnitsEnum);
			}
			return objFunction;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The events of the block worked out at the interval, from the interval that holds the first event (counted
		/// from midnight) to the one that holds the last: for pulse counts the average flow (l/s) of each interval, for
		/// the others the percentage of each interval the state was on.
		/// </summary>
		public LoggingFunction CreateDerivedLoggingFunction(TimeSpan a_tsInterval, EventDataBlock a_objBlock)
		{
			bool bPulses = a_objBlock.Type == EventDataBlockTypes.PulseCount;
			LoggingFunction objFunction = new LoggingFunction(GetName(a_objBlock), m_sSiteName, bPulses ? LoggingFunctionEnum.Flow : LoggingFunctionEnum.GeneralPurpose,
				ReadingsTypeEnum.Average, bPulses ? DataUnitsEnum.LitresPerSec : DataUnitsEnum.Percent, a_tsInterval);
			objFunction.IsDerived = true;
			objFunction.DerivedEventDataBlock = a_objBlock;
			objFunction.DerivedDataOrigin = this;
			List<KeyValuePair<DateTime, double>> objEvents = a_objBlock.Events;
			if (objEvents.Count == 0)
			{
				return objFunction;
			}
			DateTime dtFirst = objEvents[0].Key;
			DateTime dtStart = dtFirst.Date.AddTicks((dtFirst - dtFirst.Date).Ticks / a_tsInterval.Ticks * a_tsInterval.Ticks);
			int nSlots = (int)((objEvents[objEvents.Count - 1].Key - dtStart).Ticks / a_tsInterval.Ticks) + 1;
			double[] dValues = new double[nSlots];
			for (int i = 0; i < objEvents.Count; i++)
			{
				int nSlot = (int)((objEvents[i].Key - dtStart).Ticks / a_tsInterval.Ticks);
				if (bPulses)
				{
					double dLitres = DataUnitsType.ConvertUnits(objEvents[i].Value * a_objBlock.UnitsPerPulse, a_objBlock.Units, DataUnitsEnum.Litres);
					dValues[nSlot] += dLitres / a_tsInterval.TotalSeconds;
				}
				else if (objEvents[i].Value != 0)
				{
					// The state is on from this event to the next (or to the end of the last interval).
					DateTime dtOn = objEvents[i].Key;
					DateTime dtOff = i + 1 < objEvents.Count ? objEvents[i + 1].Key : dtStart.AddTicks(a_tsInterval.Ticks * nSlots);
					for (int nOn = nSlot; nOn < nSlots && dtStart.AddTicks(a_tsInterval.Ticks * nOn) < dtOff; nOn++)
					{
						DateTime dtSlotStart = dtStart.AddTicks(a_tsInterval.Ticks * nOn);
						DateTime dtFrom = dtOn > dtSlotStart ? dtOn : dtSlotStart;
						DateTime dtTo = dtOff < dtSlotStart + a_tsInterval ? dtOff : dtSlotStart + a_tsInterval;
						dValues[nOn] += (dtTo - dtFrom).TotalSeconds / a_tsInterval.TotalSeconds * 100.0;
					}
				}
			}
			objFunction.AddLoggedDataBlock(dtStart, dValues, objFunction.DataUnits.DataUnitsEnum);
			return objFunction;
		}

		//----------------------------------------------------------------
		private static string GetName(EventDataBlock a_objBlock)
		{
			return a_objBlock.Type + " " + a_objBlock.Channel;
		}
	}
}
