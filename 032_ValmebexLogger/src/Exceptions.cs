using System;

namespace Valmebex.Logger
{
	/// <summary>
	/// A logger command failed or a logger reply could not be read.
	/// </summary>
	public class LoggerException : Exception
	{
		//----------------------------------------------------------------
		private string m_sSiteDesc = "";
		private byte[] m_arResponse;

		//----------------------------------------------------------------
		public LoggerException(string a_sMessage)
			: base(a_sMessage)
		{
		}

		//----------------------------------------------------------------
		/// <param name="a_sSiteDesc">the logger's site name</param>
		/// <param name="a_sMessage">what went wrong</param>
		/// <param name="a_arResponse">the reply as received, or null</param>
		public LoggerException(string a_sSiteDesc, string a_sMessage, byte[] a_arResponse)
			: base(string.IsNullOrEmpty(a_sSiteDesc) ? a_sMessage : a_sSiteDesc + ": " + a_sMessage)
		{
			m_sSiteDesc = a_sSiteDesc;
			m_arResponse = a_arResponse;
		}

		//----------------------------------------------------------------
		public string SiteDesc
		{
			get { return m_sSiteDesc; }
		}

		//----------------------------------------------------------------
		public byte[] Response
		{
			get { return m_arResponse; }
		}
	}

	/// <summary>
	/// A value that the logger gives was asked for before the logger has sent it (over serial, before Connect).
	/// </summary>
	public class LoggerDataNotYetRetrievedException : LoggerException
	{
		//----------------------------------------------------------------
		public LoggerDataNotYetRetrievedException()
			: base("The logger has not sent this information yet")
		{
		}
	}
}
