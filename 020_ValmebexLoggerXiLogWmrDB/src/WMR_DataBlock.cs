using System;
using System.Collections;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// Stores Data reports retrieved from the WMR logger
	/// </summary>
	public class WMR_DataBlock {
		/// <summary> The enddate </summary>
		public DateTime EndDate { get { return m_dtEndDate; } set { m_dtEndDate = value; } }
		/// <summary> The endtime </summary>
		public string EndTime { get { return m_strEndTime; } set { m_strEndTime = value; } }
		/// <summary> The meter index </summary>
		public string MeterIndex { get { return m_strMeterIndex; } set { m_strMeterIndex = value; } }
		/// <summary> The daily flow total </summary>
		public string DailyFlowTotal{ get { return m_strDailyFlowTotal; } set { m_strDailyFlowTotal = value; } }
		/// <summary> Minimum flow for the day </summary>
		public string MinimumFlow { get { return m_strMinimumFlow; } set { m_strMinimumFlow = value; } }
		/// <summary> Absolute minimum for the day - for hardware version 2+ </summary>
		public string AbsoluteMinimum { get { return m_strAbsoluteMinimum; } set { m_strAbsoluteMinimum = value; } }
		/// <summary> The average flow rates in this report </summary>
		public ArrayList AverageFlows { get { return m_arAverageFlows; } set { m_arAverageFlows = value; } }

		/// <summary> The enddate </summary>
		private DateTime m_dtEndDate						= DateTime.Now;
		/// <summary> The endtime </summary>
		private string m_strEndTime							= "";
		/// <summary> The meter index </summary>
		private string m_strMeterIndex						= "";
		/// <summary> The daily flow total </summary>
		private string m_strDailyFlowTotal					= "";
		/// <summary> Minimum flow for the day </summary>
		private string m_strMinimumFlow						= "";
		/// <summary> Absolute minimum for the day - for hardware version 2+ </summary>
		private string m_strAbsoluteMinimum					= "";
		/// <summary> The average flow rates in this report </summary>
		private ArrayList m_arAverageFlows					= new ArrayList();

	}
}
