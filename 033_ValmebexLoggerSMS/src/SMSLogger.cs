using System;
using DalleRex.CommonLib;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.SMS
{
	/// <summary>
	/// A text logger that can also be reached by SMS. Over a GSM or Internet link each command goes out as the
	/// text of an SMS to LoggerPhoneNumber, through the OnSendSMS event (the host sends it). The logger's answers
	/// come back later as SMS; ProcessSMSMessage parses them through the same replies as over serial and raises
	/// their events. As an IATSMSClient it sends and receives those SMS through the SMS service plug-in.
	/// </summary>
	public class SMSLogger : TextLogger, IATSMSClient
	{
		//----------------------------------------------------------------
		/// <summary>Sends the text as an SMS to the phone number.</summary>
		public delegate void SendSMSMessage(string msg, string phoneNumber);

		//----------------------------------------------------------------
		/// <summary>Raised for every command sent over a GSM or Internet link.</summary>
		public event SendSMSMessage OnSendSMS;

		//----------------------------------------------------------------
		/// <summary>Raised for every command sent over a GSM or Internet link, for the SMS service plug-in.</summary>
		public event EventHandler<SendMessageEventArgs> SendMessage;

		//----------------------------------------------------------------
		private string m_strLoggerPhoneNumber = "";

		//----------------------------------------------------------------
		public SMSLogger(CommsType eCommsType)
			: base(eCommsType)
		{
		}

		//----------------------------------------------------------------
		/// <summary>The phone number of the logger's modem: where the commands go by SMS.</summary>
		public string LoggerPhoneNumber
		{
			get { return m_strLoggerPhoneNumber; }
			set { m_strLoggerPhoneNumber = value ?? ""; }
		}

		//----------------------------------------------------------------
		/// <summary>The logger family the SMS listener serves (the family name unless a family says otherwise).</summary>
		public virtual string SMSListenerDescription
		{
			get { return (this as ILogger) != null ? ((ILogger)this).LoggerFamilyName : GetType().Name; }
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Sends the command (with its transmit prefix) as an SMS to LoggerPhoneNumber, through OnSendSMS and through
		/// SendMessage. False when nobody sends the SMS (no OnSendSMS handler and no SendMessage handler that sent
		/// it) or there is no number to send it to.
		/// </summary>
		protected override bool SendRemoteCommand(byte[] arCommand)
		{
			if (m_strLoggerPhoneNumber.Length == 0)
			{
				return false;
			}
			string strText = ArrayToString(arCommand);
			bool bSent = false;
			SendSMSMessage objHandler = OnSendSMS;
			if (objHandler != null)
			{
				objHandler(strText, m_strLoggerPhoneNumber);
				bSent = true;
			}
			EventHandler<SendMessageEventArgs> objSendMessage = SendMessage;
			if (objSendMessage != null)
			{
				SendMessageEventArgs objArgs = new SendMessageEventArgs(GetSMSType(), new SendMessageEventArgs.MessageDetail[] { new SendMessageEventArgs.MessageDetail(m_strLoggerPhoneNumber, strText) });
				objSendMessage(this, objArgs);
				bSent |= objArgs.Success;
			}
			return bSent;
		}

		//----------------------------------------------------------------
		/// <summary>The logger type stored with this logger's SMS: SMSListenerDescription.</summary>
		public string GetSMSType()
		{
			return SMSListenerDescription;
		}

		//----------------------------------------------------------------
		bool IATSMSClient.CanProcessSMSMessage(string a_sMessage)
		{
			return IsLoggerSMSMessage(a_sMessage);
		}

		//----------------------------------------------------------------
		bool IATSMSClient.ProcessSMSMessage(string a_sID, string a_sPhoneNumber, byte[] a_byData, DateTime a_dtReceived)
		{
			return ProcessSMSMessage(a_sPhoneNumber, ArrayToString(a_byData), a_dtReceived);
		}

		//----------------------------------------------------------------
		/// <summary>True when the SMS text holds a reply of this logger (a line that starts with a registered reply).</summary>
		public bool IsLoggerSMSMessage(string strMessage)
		{
			foreach (string strLine in SplitLines(strMessage))
			{
				if (m_objResponses.Find(strLine) != null)
				{
					return true;
				}
			}
			return false;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Takes an SMS received from a logger: each line that is a registered reply is parsed, stored and its
		/// event raised with the sender's phone number. Returns false when no line was a reply of this logger.
		/// </summary>
		public bool ProcessSMSMessage(string strPhoneNumber, string strMessage, DateTime dtReceived)
		{
			bool bProcessed = false;
			PhoneNumber objPhoneNumber = new PhoneNumber(strPhoneNumber);
			foreach (string strLine in SplitLines(strMessage))
			{
				if (ProcessResponse(StringToArray(strLine), objPhoneNumber, dtReceived) != null)
				{
					bProcessed = true;
				}
			}
			return bProcessed;
		}

		//----------------------------------------------------------------
		private static string[] SplitLines(string strMessage)
		{
			return (strMessage ?? "").Split(new char[] { CR, LF }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
