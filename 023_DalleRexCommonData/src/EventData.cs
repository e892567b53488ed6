using System;
using System.Collections;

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
	}
}
