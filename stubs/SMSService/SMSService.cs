// Stand-in: the SMS service, a ServerBase (001) keeping its queues in memory over a simulated GSM modem.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Valmebex.ATSMS.Remote;
using Valmebex.ATSMS.Remote.Props;
using Valmebex.ATSMS.Remote.ServerProperties;
using Valmebex.ATSMS.Remote.SMS;

namespace SMSService
{
	/// <summary>
	/// The SMS service: the outgoing (Send) and incoming (Received, which the loggers' plug-in reads as SMSMessage)
	/// queues, archive files, the application log and the modem section of its properties.
	/// </summary>
	public class SMSService : ServerBase
	{
		//----------------------------------------------------------------
		private readonly object m_objLock = new object();
		private int m_nPort;
		private bool m_bStarted;
		private List<ATSMSMessage> m_objOutgoing = new List<ATSMSMessage>();
		private List<ATSMSMessage> m_objIncoming = new List<ATSMSMessage>();
		private Dictionary<string, List<ATSMSMessage>> m_objArchives = new Dictionary<string, List<ATSMSMessage>>();
		private List<string> m_objLog = new List<string>();
		private ModemProperties m_objModem = new ModemProperties();
		private float m_fSignalStrength = 20;

		//----------------------------------------------------------------
		public SMSService(int a_nPort)
		{
			m_nPort = a_nPort;
			m_objModem.Enabled = true;
			m_objModem.Port = "COM1";
			m_objModem.SetPortNames(new string[] { "COM1", "COM2" });
		}

		#region Service
		//----------------------------------------------------------------
		protected override int GetServicePort()
		{
			return m_nPort;
		}

		//----------------------------------------------------------------
		public override bool Start()
		{
			Register();
			AddVersion(new AssemblyProps(typeof(ServerBase).Assembly));
			AddVersion(new AssemblyProps(typeof(SMSService).Assembly));
			m_bStarted = true;
			return true;
		}

		//----------------------------------------------------------------
		public override bool Stop()
		{
			Unregister();
			m_bStarted = false;
			return true;
		}

		//----------------------------------------------------------------
		public override bool Started()
		{
			return m_bStarted;
		}

		//----------------------------------------------------------------
		/// <summary>Registers the client and tells it the modem's state.</summary>
		public override void RegisterClient(CallbackClient a_objClient)
		{
			base.RegisterClient(a_objClient);
			UpdateModemState(ModemState);
			SendSignalStrength(m_fSignalStrength);
			SendNetworkOperator("Simulated GSM");
			SendRegistrationState("Registered, home network", true);
		}

		//----------------------------------------------------------------
		private string ModemState
		{
			get { return m_objModem.Enabled ? "Started on " + m_objModem.Port : "Stopped"; }
		}
		#endregion

		#region Log
		//----------------------------------------------------------------
		public override void Message(ServerMessage a_objMessage)
		{
			Log(a_objMessage);
			if (!a_objMessage.JustLogIt && a_objMessage.MsgType != ServerMessage.MessageType.Debug)
			{
				ClientMessage(a_objMessage);
			}
		}

		//----------------------------------------------------------------
		public override void LogMessage(string a_sType, string a_sMessage)
		{
			ServerMessage.MessageType eType;
			if (!Enum.TryParse(a_sType, out eType))
			{
				eType = ServerMessage.MessageType.Message;
			}
			Log(new ServerMessage(ServerMessage.SourceType.Service, a_sMessage, eType));
		}

		//----------------------------------------------------------------
		/// <summary>Writes the app-log line that ServerMessage.Unpack reads: the time, then the packed message.</summary>
		private void Log(ServerMessage a_objMessage)
		{
			string sLine = a_objMessage.Time.ToString("dd/MM/yyyy HH:mm:ss") + "\t" + ServerMessage.Pack(a_objMessage);
			lock (m_objLog)
			{
				m_objLog.Add(sLine);
			}
			Console.WriteLine(sLine);
		}

		//----------------------------------------------------------------
		public override string[] GetAppLogMessages(int a_nCount)
		{
			lock (m_objLog)
			{
				int nStart = Math.Max(0, m_objLog.Count - a_nCount);
				return m_objLog.GetRange(nStart, m_objLog.Count - nStart).ToArray();
			}
		}
		#endregion

		#region Properties
		//----------------------------------------------------------------
		public override object GetProperties(Type a_objType)
		{
			return a_objType == typeof(ModemProperties) ? m_objModem : null;
		}

		//----------------------------------------------------------------
		/// <summary>Takes a new modem section: starting the modem sends what waits in the outgoing queue.</summary>
		public override bool SaveProperties(BaseProperties a_objProperties)
		{
			ModemProperties objModem = a_objProperties as ModemProperties;
			if (objModem == null)
			{
				return false;
			}
			objModem.SetPortNames(m_objModem.GetPortNames());
			m_objModem = objModem;
			LogMessage("Information", "Modem " + ModemState);
			UpdateModemState(ModemState);
			UpdateProperties(objModem);
			if (objModem.Enabled)
			{
				foreach (ATSMSMessage objMessage in Select(m_objOutgoing, delegate(ATSMSMessage m) { return m.Status == ATSMSMessage.MessageStatus.Send; }))
				{
					Transmit(objMessage);
				}
			}
			return true;
		}
		#endregion

		#region Messages
		//----------------------------------------------------------------
		/// <summary>Queues an SMS to send; a number without '+' is taken as a local number of the country code.</summary>
		public override void SendSMS(string a_sCountryCode, string a_sMessage, string a_sPhoneNumber, string a_sLoggerType)
		{
			string sNumber = a_sPhoneNumber.StartsWith("+") ? a_sPhoneNumber : "+" + a_sCountryCode + a_sPhoneNumber.TrimStart('0');
			ATSMSMessage objMessage = new ATSMSMessage(sNumber, a_sMessage, ATSMSMessage.MessageStatus.Send);
			objMessage.LoggerType = a_sLoggerType ?? "";
			lock (m_objLock)
			{
				m_objOutgoing.Add(objMessage);
			}
			LogMessage("Information", "SMS to " + objMessage.PhoneNumber + " queued: " + a_sMessage);
			ClientMessage(ATSMSMessage.MessageType.Send, objMessage);
			if (m_objModem.Enabled)
			{
				Transmit(objMessage);
			}
		}

		//----------------------------------------------------------------
		/// <summary>The simulated modem sends the SMS: encodes it as an SMS-SUBMIT PDU and marks it Sent.</summary>
		private void Transmit(ATSMSMessage a_objMessage)
		{
			ATSMSMessage.MessageStatus eStatus = ATSMSMessage.MessageStatus.Sent;
			try
			{
				string sPDU = a_objMessage.ConvertToPDU();
				LogMessage("Information", string.Format("AT+CMGS={0} {1}", sPDU.Length / 2 - 1, sPDU));
			}
			catch (Exception ex)
			{
				eStatus = ATSMSMessage.MessageStatus.Failed;
				a_objMessage.Note = ex.Message;
				LogMessage("Error", "SMS to " + a_objMessage.PhoneNumber + " not sent: " + ex.Message);
			}
			a_objMessage.Status = eStatus;
			StatusChanged(ATSMSMessage.MessageType.Send, new List<ATSMSMessage>() { a_objMessage }, eStatus);
		}

		//----------------------------------------------------------------
		private List<ATSMSMessage> Queue(ATSMSMessage.MessageType a_eType)
		{
			return a_eType == ATSMSMessage.MessageType.Send ? m_objOutgoing : m_objIncoming;
		}

		//----------------------------------------------------------------
		public override List<ATSMSMessage> GetMessages(string a_sExpressionCondition, PageInfo a_objInfo, out int a_nTotalMessages)
		{
			return Query(Queue(a_objInfo.MessageType), a_sExpressionCondition, a_objInfo, out a_nTotalMessages);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The page of the queue's messages that match the XPath predicate over the SMSMessage elements, sorted by
		/// the page's column. A predicate that is no valid XPath matches nothing.
		/// </summary>
		private List<ATSMSMessage> Query(List<ATSMSMessage> a_objQueue, string a_sCondition, PageInfo a_objInfo, out int a_nTotalMessages)
		{
			XmlDocument objDocument = new XmlDocument();
			objDocument.AppendChild(objDocument.CreateElement("SMSMessages"));
			lock (m_objLock)
			{
				foreach (ATSMSMessage objMessage in a_objQueue)
				{
					XmlNode objNode;
					objMessage.Save(objDocument.DocumentElement, out objNode);
				}
			}
			List<ATSMSMessage> objFound = new List<ATSMSMessage>();
			try
			{
				string sPath = "/SMSMessages/SMSMessage" + (string.IsNullOrEmpty(a_sCondition) ? "" : "[" + a_sCondition + "]");
				foreach (XmlNode objNode in objDocument.SelectNodes(sPath))
				{
					ATSMSMessage objMessage = new ATSMSMessage();
					objMessage.Load(new XmlNodeReader(objNode));
					objFound.Add(objMessage);
				}
			}
			catch (XPathException ex)
			{
				LogMessage("Warning", "Query \"" + a_sCondition + "\": " + ex.Message);
			}
			objFound.Sort(delegate(ATSMSMessage a, ATSMSMessage b) { return Compare(a, b, a_objInfo.SortColumn); });
			if (a_objInfo.SortOrder == XmlSortOrder.Descending)
			{
				objFound.Reverse();
			}
			a_nTotalMessages = objFound.Count;
			int nStart = Math.Min(Math.Max(a_objInfo.Start, 1) - 1, objFound.Count);
			return objFound.GetRange(nStart, Math.Min(a_objInfo.Count, objFound.Count - nStart));
		}

		//----------------------------------------------------------------
		private static int Compare(ATSMSMessage a, ATSMSMessage b, PageInfo.SortBy a_eSortBy)
		{
			switch (a_eSortBy)
			{
				case PageInfo.SortBy.DateTime: return a.DateTime.CompareTo(b.DateTime);
				case PageInfo.SortBy.Message: return string.CompareOrdinal(a.Message, b.Message);
				case PageInfo.SortBy.Status: return a.Status.CompareTo(b.Status);
				case PageInfo.SortBy.PhoneNumber: return string.CompareOrdinal(a.PhoneNumber, b.PhoneNumber);
				case PageInfo.SortBy.LoggerType: return string.CompareOrdinal(a.LoggerType, b.LoggerType);
				case PageInfo.SortBy.Notes: return string.CompareOrdinal(a.Note, b.Note);
				default: return string.CompareOrdinal(a.ID, b.ID);
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Gives the messages their new status (a logger's type with it): Delete removes them, Send on the outgoing
		/// queue sends them again. The clients are told.
		/// </summary>
		public override void UpdateSMSMessageStatus(List<ATSMSMessage> a_objMessages, ATSMSMessage.MessageType a_eType, ATSMSMessage.MessageStatus a_eNewStatus)
		{
			List<ATSMSMessage> objChanged = Update(Queue(a_eType), a_objMessages, a_eNewStatus);
			LogMessage("Information", string.Format("{0} {1} message(s) now {2}", objChanged.Count, a_eType, a_eNewStatus));
			StatusChanged(a_eType, objChanged, a_eNewStatus);
			if (a_eType == ATSMSMessage.MessageType.Send && a_eNewStatus == ATSMSMessage.MessageStatus.Send && m_objModem.Enabled)
			{
				objChanged.ForEach(Transmit);
			}
		}

		//----------------------------------------------------------------
		private List<ATSMSMessage> Update(List<ATSMSMessage> a_objQueue, List<ATSMSMessage> a_objMessages, ATSMSMessage.MessageStatus a_eNewStatus)
		{
			List<ATSMSMessage> objChanged = new List<ATSMSMessage>();
			lock (m_objLock)
			{
				foreach (ATSMSMessage objMessage in a_objMessages)
				{
					ATSMSMessage objStored = a_objQueue.Find(delegate(ATSMSMessage m) { return m.ID == objMessage.ID; });
					if (objStored == null)
					{
						continue;
					}
					if (a_eNewStatus == ATSMSMessage.MessageStatus.Delete)
					{
						a_objQueue.Remove(objStored);
					}
					if (objMessage.LoggerType.Length > 0)
					{
						objStored.LoggerType = objMessage.LoggerType;
					}
					objStored.Status = a_eNewStatus;
					objChanged.Add(objStored);
				}
			}
			return objChanged;
		}

		//----------------------------------------------------------------
		private List<ATSMSMessage> Select(List<ATSMSMessage> a_objQueue, Predicate<ATSMSMessage> a_objMatch)
		{
			lock (m_objLock)
			{
				return a_objQueue.FindAll(a_objMatch);
			}
		}
		#endregion

		#region Archive
		//----------------------------------------------------------------
		public override List<string> GetArchiveFiles()
		{
			lock (m_objLock)
			{
				return new List<string>(m_objArchives.Keys);
			}
		}

		//----------------------------------------------------------------
		private List<ATSMSMessage> Archive(string a_sFile)
		{
			lock (m_objLock)
			{
				foreach (KeyValuePair<string, List<ATSMSMessage>> objArchive in m_objArchives)
				{
					if (Path.GetFileName(objArchive.Key) == Path.GetFileName(a_sFile))
					{
						return objArchive.Value;
					}
				}
			}
			return new List<ATSMSMessage>();
		}

		//----------------------------------------------------------------
		public override List<ATSMSMessage> GetArchiveMessages(FileInfo a_objArchiveFile, string a_sExpressionCondition, PageInfo a_objInfo, out int a_nTotalMessages)
		{
			return Query(Archive(a_objArchiveFile.Name), a_sExpressionCondition, a_objInfo, out a_nTotalMessages);
		}

		//----------------------------------------------------------------
		public override void UpdateSMSArchiveStatus(string a_sFile, List<ATSMSMessage> a_objMessages, ATSMSMessage.MessageType a_eType, ATSMSMessage.MessageStatus a_eNewStatus)
		{
			List<ATSMSMessage> objChanged = Update(Archive(a_sFile), a_objMessages, a_eNewStatus);
			LogMessage("Information", string.Format("{0} message(s) of {1} now {2}", objChanged.Count, a_sFile, a_eNewStatus));
		}

		//----------------------------------------------------------------
		/// <summary>Moves the messages that are no longer waiting (to be sent or read) into today's archive files.</summary>
		private void MoveToArchive()
		{
			lock (m_objLock)
			{
				foreach (ATSMSMessage.MessageType eType in new ATSMSMessage.MessageType[] { ATSMSMessage.MessageType.Send, ATSMSMessage.MessageType.Received })
				{
					ATSMSMessage.MessageStatus eWaiting = eType == ATSMSMessage.MessageType.Send ? ATSMSMessage.MessageStatus.Send : ATSMSMessage.MessageStatus.Received;
					List<ATSMSMessage> objDone = Queue(eType).FindAll(delegate(ATSMSMessage m) { return m.Status != eWaiting; });
					string sFile = Path.Combine("Archive", string.Format("{0}_{1:yyyyMMdd}.xml", eType, DateTime.Now));
					if (!m_objArchives.ContainsKey(sFile))
					{
						m_objArchives[sFile] = new List<ATSMSMessage>();
					}
					m_objArchives[sFile].AddRange(objDone);
					Queue(eType).RemoveAll(delegate(ATSMSMessage m) { return objDone.Contains(m); });
					Console.WriteLine("{0}: {1} message(s) archived", sFile, objDone.Count);
				}
			}
		}
		#endregion

		#region Simulated modem
		//----------------------------------------------------------------
		/// <summary>What the simulated modem reports: a received SMS (text or PDU) or its signal strength; or a console command.</summary>
		public void Modem(string a_sLine)
		{
			string[] sParts = a_sLine.Trim().Split(new char[] { ' ' }, 3);
			try
			{
				switch (sParts[0])
				{
					case "sms":
						Receive(new ATSMSMessage(sParts[1], sParts.Length > 2 ? sParts[2] : "", DateTime.Now, ATSMSMessage.MessageStatus.Received));
						break;
					case "pdu":
						Receive(new ATSMSMessage(sParts[1], sParts[1].Length / 2, ATSMSMessage.MessageStatus.Received));
						break;
					case "signal":
						m_fSignalStrength = float.Parse(sParts[1]);
						SendSignalStrength(m_fSignalStrength);
						break;
					case "archive":
						MoveToArchive();
						break;
					case "list":
						foreach (ATSMSMessage.MessageType eType in new ATSMSMessage.MessageType[] { ATSMSMessage.MessageType.Send, ATSMSMessage.MessageType.Received })
						{
							foreach (ATSMSMessage objMessage in Select(Queue(eType), delegate(ATSMSMessage m) { return true; }))
							{
								Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", eType, objMessage.Status, objMessage.PhoneNumber, objMessage.LoggerType, objMessage.DateTime.ToString("dd/MM/yyyy HH:mm:ss"), objMessage.Message);
							}
						}
						Console.WriteLine("end of list");
						break;
					default:
						Console.WriteLine("commands: sms <phone> <text> | pdu <hex> | signal <0-31> | archive | list | quit");
						break;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		//----------------------------------------------------------------
		/// <summary>An SMS has come in: it is stored and handed to the clients, for the loggers, as an SMSMessage.</summary>
		private void Receive(ATSMSMessage a_objMessage)
		{
			if (!m_objModem.Enabled)
			{
				LogMessage("Warning", "Modem stopped: SMS from " + a_objMessage.PhoneNumber + " not received");
				return;
			}
			lock (m_objLock)
			{
				m_objIncoming.Add(a_objMessage);
			}
			LogMessage("Information", "SMS from " + a_objMessage.PhoneNumber + " received: " + a_objMessage.Message);
			ClientMessage(ATSMSMessage.MessageType.SMSMessage, a_objMessage);
		}
		#endregion
	}
}
