using System;

namespace Valmebex.SerialComms{

	/// <summary>
	/// How a reply is compared with an expected response (always ignoring case)
	/// </summary>
	public enum ResponseCompareType
		{
		WholeString,
		AnyPartOfString,
		LeftOfString,
		RightOfString
		}

	/// <summary>
	/// An expected response and how a reply is matched against it
	/// </summary>
	public class ResponseInfo
		{
		private string m_strResponse;
		private ResponseCompareType m_eResponseCompareType;

		public ResponseInfo(string strResponse,ResponseCompareType eResponseCompareType)
			{
			m_strResponse=strResponse;
			m_eResponseCompareType=eResponseCompareType;
			}

		public string Response
		{
			get{return m_strResponse;}
			set{m_strResponse=value;}
		}

		public ResponseCompareType ResponseCompareType{get{return m_eResponseCompareType;}}
		}

	/// <summary>
	/// A time-out that starts when it is made (or restarted) and tells whether its period has passed
	/// </summary>
	public class TimeoutFlag
		{
		private System.Diagnostics.Stopwatch m_objStopwatch=new System.Diagnostics.Stopwatch();
		private long m_lPeriod;

		/// <param name="iMilliseconds">The period in milliseconds</param>
		public TimeoutFlag(int iMilliseconds)
			{
			m_lPeriod=iMilliseconds;
			m_objStopwatch.Start();
			}

		/// <summary>
		/// Restart the time-out with a new period
		/// </summary>
		/// <param name="iSeconds">The period in seconds, as SerialPort.TimeoutPeriod gives it</param>
		public void Start(int iSeconds)
			{
			m_lPeriod=iSeconds*1000L;
			m_objStopwatch.Reset();
			m_objStopwatch.Start();
			}

		public bool TimeoutReached{get{return m_objStopwatch.ElapsedMilliseconds>=m_lPeriod;}}
		}
}
