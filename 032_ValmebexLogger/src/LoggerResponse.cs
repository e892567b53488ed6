using System;
using System.Collections.Generic;
using DalleRex.CommonLib;

namespace Valmebex.Logger
{
	/// <summary>
	/// One kind of logger reply: the text a reply of this kind starts with, the flag a command waits on, the type
	/// of its arguments, the last reply of the kind and the handlers of its event.
	/// </summary>
	public class LoggerResponse
	{
		//----------------------------------------------------------------
		private string m_sKey;
		private ulong m_ulFlag;
		private string m_sDescription;
		private Type m_objArgsType;
		private LoggerResponseEventArgs m_objLastResponseEventArgs;
		private Delegate m_objHandler;

		//----------------------------------------------------------------
		/// <param name="a_sKey">the text a reply of this kind starts with (e.g. "!LI")</param>
		/// <param name="a_ulFlag">the flag bit of the reply</param>
		/// <param name="a_sDescription">the name of the reply</param>
		/// <param name="a_objArgsType">the arguments type: a LoggerResponseEventArgs and ILoggerResponseEventArgs
		/// with a constructor taking the received reply's arguments</param>
		public LoggerResponse(string a_sKey, ulong a_ulFlag, string a_sDescription, Type a_objArgsType)
		{
			m_sKey = a_sKey;
			m_ulFlag = a_ulFlag;
			m_sDescription = a_sDescription;
			m_objArgsType = a_objArgsType;
		}

		//----------------------------------------------------------------
		public string Key
		{
			get { return m_sKey; }
		}

		//----------------------------------------------------------------
		public ulong Flag
		{
			get { return m_ulFlag; }
		}

		//----------------------------------------------------------------
		public string Description
		{
			get { return m_sDescription; }
		}

		//----------------------------------------------------------------
		public Type ArgsType
		{
			get { return m_objArgsType; }
		}

		//----------------------------------------------------------------
		/// <summary>The parsed arguments of the last reply of this kind; null before one has arrived.</summary>
		public LoggerResponseEventArgs LastResponseEventArgs
		{
			get { return m_objLastResponseEventArgs; }
			set { m_objLastResponseEventArgs = value; }
		}

		//----------------------------------------------------------------
		/// <summary>The handlers called as (object sender, args) when a reply of this kind arrives.</summary>
		public Delegate OnLoggerResponseReceivedHandler
		{
			get { return m_objHandler; }
			set { m_objHandler = value; }
		}
	}

	/// <summary>
	/// A received logger reply: the raw bytes, when it came, from which logger and phone.
	/// </summary>
	public class LoggerResponseEventArgs : EventArgs, ICloneable
	{
		//----------------------------------------------------------------
		private string m_sSiteDesc = "";
		private PhoneNumber m_objPhoneNumber;
		private byte[] m_arResponse = new byte[0];
		private DateTime m_dtReceived;

		//----------------------------------------------------------------
		public LoggerResponseEventArgs(string a_sSiteDesc, PhoneNumber a_objPhoneNumber, byte[] a_arResponse, DateTime a_dtReceived)
		{
			m_sSiteDesc = a_sSiteDesc ?? "";
			m_objPhoneNumber = a_objPhoneNumber;
			m_arResponse = a_arResponse ?? new byte[0];
			m_dtReceived = a_dtReceived;
		}

		//----------------------------------------------------------------
		/// <summary>Copies the reply of another arguments object; a null one gives an empty reply.</summary>
		protected LoggerResponseEventArgs(LoggerResponseEventArgs a_objCopyFrom)
		{
			if (a_objCopyFrom != null)
			{
				m_sSiteDesc = a_objCopyFrom.m_sSiteDesc;
				m_objPhoneNumber = a_objCopyFrom.m_objPhoneNumber;
				m_arResponse = a_objCopyFrom.m_arResponse;
				m_dtReceived = a_objCopyFrom.m_dtReceived;
			}
		}

		//----------------------------------------------------------------
		/// <summary>The site name of the logger that sent the reply.</summary>
		public string SiteDesc
		{
			get { return m_sSiteDesc; }
		}

		//----------------------------------------------------------------
		/// <summary>The phone number the reply came from (SMS); null for a serial reply.</summary>
		public PhoneNumber PhoneNumber
		{
			get { return m_objPhoneNumber; }
		}

		//----------------------------------------------------------------
		public byte[] Response
		{
			get { return m_arResponse; }
		}

		//----------------------------------------------------------------
		public DateTime Received
		{
			get { return m_dtReceived; }
		}

		//----------------------------------------------------------------
		/// <summary>A copy of the same type, so a stored reply can be handed out without later replies changing it.</summary>
		public virtual object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// The registered replies of a logger, found by the numeric value of their flag (any flag enum of the logger
	/// families) or by the text a reply starts with.
	/// </summary>
	public class LoggerResponseTable
	{
		//----------------------------------------------------------------
		private Dictionary<ulong, LoggerResponse> m_objByFlag = new Dictionary<ulong, LoggerResponse>();

		//----------------------------------------------------------------
		/// <summary>The reply registered under the flag's value; null when none is.</summary>
		public LoggerResponse this[Enum a_eFlag]
		{
			get
			{
				LoggerResponse objResponse;
				m_objByFlag.TryGetValue(Convert.ToUInt64(a_eFlag), out objResponse);
				return objResponse;
			}
		}

		//----------------------------------------------------------------
		/// <summary>Registers a reply; one registered before under the same flag is replaced.</summary>
		public void Add(LoggerResponse objResponse)
		{
			m_objByFlag[objResponse.Flag] = objResponse;
		}

		//----------------------------------------------------------------
		public void Clear()
		{
			m_objByFlag.Clear();
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The reply kind whose key the text starts with; where several keys fit ("!DT" and "!DTX") the longest
		/// one. Null when no key fits.
		/// </summary>
		public LoggerResponse Find(string a_sResponse)
		{
			LoggerResponse objFound = null;
			foreach (LoggerResponse objResponse in m_objByFlag.Values)
			{
				if (a_sResponse.StartsWith(objResponse.Key, StringComparison.Ordinal) && (objFound == null || objResponse.Key.Length > objFound.Key.Length))
				{
					objFound = objResponse;
				}
			}
			return objFound;
		}
	}
}
