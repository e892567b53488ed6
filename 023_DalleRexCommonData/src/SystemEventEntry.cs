using System;

namespace DalleRex.CommonData
{
	/// <summary>Where a system event of a site came from.</summary>
	public enum SystemEventState
	{
		/// <summary>A message the logger sent by SMS (an alarm or its clearing).</summary>
		GSM
	}

	/// <summary>
	/// A system event of a site (such as an alarm a logger sends by SMS): when it happened, where it came from and
	/// its text. EventData.Events holds them.
	/// </summary>
	[Serializable]
	public class SystemEventEntry
	{
		//----------------------------------------------------------------
		private DateTime m_dtEventTime;
		private SystemEventState m_eState;
		private string m_sText;

		//----------------------------------------------------------------
		public SystemEventEntry(DateTime a_dtEventTime, SystemEventState a_eState, string a_sText)
		{
			m_dtEventTime = a_dtEventTime;
			m_eState = a_eState;
			m_sText = a_sText == null ? "" : a_sText;
		}

		//----------------------------------------------------------------
		public DateTime EventTime { get { return m_dtEventTime; } }
		public SystemEventState State { get { return m_eState; } }
		public string Text { get { return m_sText; } }
	}
}
