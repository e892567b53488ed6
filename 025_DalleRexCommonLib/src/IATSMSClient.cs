using System;
using System.Collections.Generic;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A logger that sends and receives its data by SMS through the SMS service plug-in: the plug-in hands it the
	/// incoming SMS it recognises and sends the SMS it asks for.
	/// </summary>
	public interface IATSMSClient
	{
		/// <summary>Raised when the logger wants SMS sent.</summary>
		event EventHandler<SendMessageEventArgs> SendMessage;
		/// <summary>The logger-type tag stored with the SMS of this logger.</summary>
		string GetSMSType();
		/// <summary>True when the logger recognises the text of an incoming SMS as its own.</summary>
		bool CanProcessSMSMessage(string a_sMessage);
		/// <summary>Decodes and stores an incoming SMS; false when it was not processed.</summary>
		bool ProcessSMSMessage(string a_sID, string a_sPhoneNumber, byte[] a_byData, DateTime a_dtReceived);
	}

	/// <summary>
	/// The SMS that a logger asks to be sent (IATSMSClient.SendMessage); the sender sets Success.
	/// </summary>
	public class SendMessageEventArgs : EventArgs
	{
		//----------------------------------------------------------------
		private string m_sLoggerType;
		private List<MessageDetail> m_objMessages;
		private bool m_bSuccess;

		//----------------------------------------------------------------
		public SendMessageEventArgs(string a_sLoggerType, IEnumerable<MessageDetail> a_objMessages)
		{
			m_sLoggerType = a_sLoggerType;
			m_objMessages = new List<MessageDetail>(a_objMessages);
		}

		//----------------------------------------------------------------
		public string LoggerType { get { return m_sLoggerType; } }
		public IEnumerable<MessageDetail> Messages { get { return m_objMessages; } }
		public bool Success { get { return m_bSuccess; } set { m_bSuccess = value; } }

		//----------------------------------------------------------------
		/// <summary>One SMS: the phone number (local or international form) and the text.</summary>
		public class MessageDetail
		{
			//----------------------------------------------------------------
			private string m_sPhoneNumber;
			private string m_sMessage;

			//----------------------------------------------------------------
			public MessageDetail(string a_sPhoneNumber, string a_sMessage)
			{
				m_sPhoneNumber = a_sPhoneNumber;
				m_sMessage = a_sMessage;
			}

			//----------------------------------------------------------------
			public string PhoneNumber { get { return m_sPhoneNumber; } set { m_sPhoneNumber = value; } }
			public string Message { get { return m_sMessage; } }
		}
	}
}
