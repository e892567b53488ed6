using System;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DalleRex.CommonLib;
using Valmebex.SerialComms;

namespace Valmebex.Logger
{
	/// <summary>
	/// Base of every logger driver. It owns the link to the logger (a serial port, or SMS for the other comms
	/// types), wakes a logger that has been idle, sends commands, reads the replies through the family's
	/// ILoggerComms, checks them for errors, parses each one into the arguments type registered for it and
	/// raises its event. A subclass must implement ILogger and ILoggerComms.
	/// </summary>
	public class Logger : IDisposable
	{
		//----------------------------------------------------------------
		public const char CR = '\r';
		public const char LF = '\n';

		//----------------------------------------------------------------
		private static ResourceManager s_objResourceManager = new ResourceManager("Valmebex.Logger.Language", typeof(Logger).Assembly);

		//----------------------------------------------------------------
		/// <summary>The last command sent, as sent (prefix and terminator included).</summary>
		protected byte[] m_arLastCommandSent = new byte[0];
		/// <summary>The registered replies.</summary>
		protected LoggerResponseTable m_objResponses = new LoggerResponseTable();
		protected LoggerCommandBuilder m_objLoggerCommandBuilder;
		/// <summary>While set, replies are stored but no events are raised.</summary>
		protected bool m_bSupressEvents;
		/// <summary>When the logger last answered; the logger is woken first when it has been idle longer than HardwareInactivityTimeout.</summary>
		protected DateTime m_dtLastCommsActivity = DateTime.MinValue;

		//----------------------------------------------------------------
		private CommsType m_eCommsType;
		private SerialPort m_objSerialPort;
		private TimeSpan m_tsHardwareInactivityTimeout = TimeSpan.FromSeconds(30);
		private bool m_bUseMultiThreadingForResponseEvents;
		private bool m_bCheckAwake;
		private ulong m_ulReceivedFlags;
		private readonly object m_objCommsLock = new object();

		//----------------------------------------------------------------
		public Logger(CommsType eCommsType)
		{
			m_eCommsType = eCommsType;
			if (m_eCommsType == CommsType.Serial)
			{
				m_objSerialPort = new SerialPort();
			}
			ILogger objLogger = this as ILogger;
			if (objLogger != null)
			{
				m_objLoggerCommandBuilder = objLogger.CreateCommandBuilder();
				AddLoggerResponses(objLogger.LoggerResponses, false);
			}
		}

		//----------------------------------------------------------------
		public CommsType CommsType
		{
			get { return m_eCommsType; }
		}

		//----------------------------------------------------------------
		/// <summary>The serial port; null for the other comms types.</summary>
		public SerialPort SerialPort
		{
			get { return m_objSerialPort; }
		}

		//----------------------------------------------------------------
		/// <summary>After this long without a reply the logger is taken to be asleep and is woken before the next command.</summary>
		public TimeSpan HardwareInactivityTimeout
		{
			get { return m_tsHardwareInactivityTimeout; }
			set { m_tsHardwareInactivityTimeout = value; }
		}

		//----------------------------------------------------------------
		/// <summary>Raise reply events on thread-pool threads instead of the thread that sent the command.</summary>
		public bool UseMultiThreadingForResponseEvents
		{
			get { return m_bUseMultiThreadingForResponseEvents; }
			set { m_bUseMultiThreadingForResponseEvents = value; }
		}

		//----------------------------------------------------------------
		/// <summary>While set, the logger is woken before every command, however recently it answered.</summary>
		public bool CheckAwake
		{
			get { return m_bCheckAwake; }
			set { m_bCheckAwake = value; }
		}

		//----------------------------------------------------------------
		/// <summary>How often a command is sent again when the logger reports a slave board fault.</summary>
		public int SlaveLoggerFaultRetries
		{
			get { return 3; }
		}

		//----------------------------------------------------------------
		/// <summary>The base's strings (a System.Resources.ResourceManager).</summary>
		public object ResourceManager
		{
			get { return s_objResourceManager; }
		}

		//----------------------------------------------------------------
		/// <summary>
		/// A name a logger can store: not empty, printable ASCII, and none of the characters that separate a
		/// command's parameters (double quote and comma).
		/// </summary>
		public static bool IsValidSiteName(string strName)
		{
			if (strName == null || strName.Trim().Length == 0)
			{
				return false;
			}
			foreach (char c in strName)
			{
				if (c < 0x20 || c > 0x7E || c == '"' || c == ',')
				{
					return false;
				}
			}
			return true;
		}

		#region Connect
		//----------------------------------------------------------------
		/// <summary>Opens the serial port (other links need no opening). The logger is woken by the first command.</summary>
		public virtual bool Connect(IWin32Window owner, int iPortNo)
		{
			m_dtLastCommsActivity = DateTime.MinValue;
			if (m_eCommsType != CommsType.Serial)
			{
				return true;
			}
			return m_objSerialPort.Connect(owner, iPortNo);
		}

		//----------------------------------------------------------------
		public virtual void Disconnect()
		{
			if (m_objSerialPort != null && m_objSerialPort.IsConnected)
			{
				m_objSerialPort.Disconnect();
			}
		}

		//----------------------------------------------------------------
		public void Dispose()
		{
			Disconnect();
			if (m_objSerialPort != null)
			{
				m_objSerialPort.Dispose();
			}
		}
		#endregion

		#region Responses
		//----------------------------------------------------------------
		/// <summary>Registers replies; with a_bClearExisting the replies registered before are dropped first.</summary>
		protected void AddLoggerResponses(LoggerResponse[] arResponses, bool a_bClearExisting)
		{
			if (a_bClearExisting)
			{
				m_objResponses.Clear();
			}
			if (arResponses != null)
			{
				foreach (LoggerResponse objResponse in arResponses)
				{
					m_objResponses.Add(objResponse);
				}
			}
		}

		//----------------------------------------------------------------
		/// <summary>True when the reply the flag stands for arrived since the last command was sent.</summary>
		public bool CommandReceived(LoggerCommandFlags eFlag)
		{
			return eFlag != LoggerCommandFlags.None && (m_ulReceivedFlags & (ulong)eFlag) == (ulong)eFlag;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Takes one received reply: the registered reply kind it starts with is parsed into its arguments type,
		/// stored as that kind's last reply and its event is raised. Returns the kind, or null when the reply is
		/// of no registered kind. A reply that does not parse throws.
		/// </summary>
		protected LoggerResponse ProcessResponse(byte[] arResponse, PhoneNumber objPhoneNumber, DateTime dtReceived)
		{
			string strResponse = ArrayToString(arResponse);
			LoggerResponse objResponse = m_objResponses.Find(strResponse);
			if (objResponse == null)
			{
				return null;
			}
			ILogger objLogger = this as ILogger;
			LoggerResponseEventArgs objReceived = CreateLoggerResponseEventArgs(objLogger != null ? objLogger.SiteDesc : "", objPhoneNumber, arResponse, dtReceived);
			LoggerResponseEventArgs objArgs = (LoggerResponseEventArgs)Activator.CreateInstance(objResponse.ArgsType, new object[] { objReceived });
			ILoggerResponseEventArgs objParser = objArgs as ILoggerResponseEventArgs;
			if (objParser != null)
			{
				objParser.Clear();
				objParser.ParseResponse(objReceived, this);
			}
			objResponse.LastResponseEventArgs = objArgs;
			m_ulReceivedFlags |= objResponse.Flag;
			RaiseResponseEvent(objResponse.OnLoggerResponseReceivedHandler, objArgs);
			return objResponse;
		}

		//----------------------------------------------------------------
		private void RaiseResponseEvent(Delegate objHandler, LoggerResponseEventArgs objArgs)
		{
			if (objHandler == null || m_bSupressEvents)
			{
				return;
			}
			if (m_bUseMultiThreadingForResponseEvents)
			{
				ThreadPool.QueueUserWorkItem(delegate(object state) { objHandler.DynamicInvoke(this, objArgs); });
			}
			else
			{
				objHandler.DynamicInvoke(this, objArgs);
			}
		}
		#endregion

		#region Send and wait
		//----------------------------------------------------------------
		public virtual bool SendCommand(byte[] arCommand, string strDescription)
		{
			return SendCommand(arCommand, strDescription, LoggerCommandFlags.None, true);
		}

		//----------------------------------------------------------------
		public virtual bool SendCommand(byte[] arCommand, LoggerCommandFlags eCommandToWaitFor)
		{
			return SendCommand(arCommand, "", eCommandToWaitFor, true);
		}

		//----------------------------------------------------------------
		public virtual bool SendCommand(byte[] arCommand, string strDescription, LoggerCommandFlags eCommandToWaitFor)
		{
			return SendCommand(arCommand, strDescription, eCommandToWaitFor, true);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Sends a command and, over serial, waits for the reply eCommandToWaitFor stands for (None: no reply is
		/// awaited). A logger idle for longer than HardwareInactivityTimeout is woken first. Returns false when
		/// the logger does not wake or the reply does not come within the port's time-out; an error reply throws
		/// the family's exception. Over the other links the command goes out as an SMS (SendRemoteCommand) and
		/// the replies come back later.
		/// </summary>
		public virtual bool SendCommand(byte[] arCommand, string strDescription, LoggerCommandFlags eCommandToWaitFor, bool a_blnKnownResponseSize)
		{
			byte[] arSend = PrepareCommandForSending(arCommand);
			if (m_eCommsType != CommsType.Serial)
			{
				return SendRemoteCommand(arSend);
			}
			lock (m_objCommsLock)
			{
				if (m_bCheckAwake || DateTime.Now - m_dtLastCommsActivity > m_tsHardwareInactivityTimeout)
				{
					if (!((ILoggerComms)this).SendLoggerWakeUp())
					{
						return false;
					}
					m_dtLastCommsActivity = DateTime.Now;
				}
				if (strDescription != null && strDescription.Length > 0)
				{
					m_objSerialPort.OutputDiagnostics(strDescription + CR, CommsEventType.Description);
				}
				m_ulReceivedFlags = 0;
				byte[] arTerminator = StringToArray(m_objSerialPort.OutgoingStringTerminator);
				byte[] arLine = new byte[arSend.Length + arTerminator.Length];
				arSend.CopyTo(arLine, 0);
				arTerminator.CopyTo(arLine, arSend.Length);
				m_arLastCommandSent = arLine;
				if (!m_objSerialPort.Send(arLine))
				{
					return false;
				}
				if (eCommandToWaitFor == LoggerCommandFlags.None)
				{
					return true;
				}
				return WaitForCommand(eCommandToWaitFor, a_blnKnownResponseSize);
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Reads replies until the one the flag stands for has arrived (true) or the port's time-out has run out
		/// (false). Other registered replies that arrive meanwhile are processed too; unknown lines are skipped.
		/// An error reply throws the exception the family makes of it.
		/// </summary>
		public bool WaitForCommand(LoggerCommandFlags eCommandFlag, bool a_blnKnownResponseSize)
		{
			if (CommandReceived(eCommandFlag))
			{
				return true;
			}
			ILoggerComms objComms = (ILoggerComms)this;
			TimeoutFlag objDeadline = new TimeoutFlag(m_objSerialPort.TimeoutPeriod * 1000);
			while (!objDeadline.TimeoutReached)
			{
				byte[] arResponse;
				try
				{
					TimeoutFlag objTimeoutFlag = null;
					arResponse = objComms.GetNextResponse(ref objTimeoutFlag, a_blnKnownResponseSize);
				}
				catch (SCTimeoutException)
				{
					return false;
				}
				if (arResponse == null || arResponse.Length == 0)
				{
					continue;
				}
				objComms.RemoveSendCommand(ref arResponse);
				if (!objComms.IsCommandResponse(arResponse))
				{
					continue;
				}
				Exception ex;
				if (CheckResponseForErrors(arResponse, out ex) != (int)LoggerResponseError.OK)
				{
					m_dtLastCommsActivity = DateTime.Now;
					throw ex ?? new LoggerException((this as ILogger) != null ? ((ILogger)this).SiteDesc : "", "Error reply", arResponse);
				}
				LoggerResponse objResponse = ProcessResponse(arResponse, null, DateTime.Now);
				m_dtLastCommsActivity = DateTime.Now;
				if (objResponse != null && objResponse.Flag == (ulong)eCommandFlag)
				{
					return true;
				}
			}
			return false;
		}

		//----------------------------------------------------------------
		/// <summary>Sends a command over a link other than serial; the base has no such link and sends nothing.</summary>
		protected virtual bool SendRemoteCommand(byte[] arCommand)
		{
			return false;
		}
		#endregion

		#region Protocol hooks
		//----------------------------------------------------------------
		/// <summary>The command as it goes on the link (the family adds its transmit prefix).</summary>
		protected virtual byte[] PrepareCommandForSending(byte[] arBuffer)
		{
			return arBuffer;
		}

		//----------------------------------------------------------------
		/// <summary>The error code in a reply (0: none) and the exception that stands for it.</summary>
		protected virtual int CheckResponseForErrors(byte[] arResponse, out Exception ex)
		{
			ex = null;
			return (int)LoggerResponseError.OK;
		}

		//----------------------------------------------------------------
		protected virtual LoggerResponseEventArgs CreateLoggerResponseEventArgs(string strSiteName, PhoneNumber a_objPhoneNumber, byte[] arResponse, DateTime dtReceived)
		{
			return new LoggerResponseEventArgs(strSiteName, a_objPhoneNumber, arResponse, dtReceived);
		}

		//----------------------------------------------------------------
		/// <summary>Self-test of the link: the serial port must be open.</summary>
		protected virtual void TestCommands()
		{
			if (m_eCommsType == CommsType.Serial && !m_objSerialPort.IsConnected)
			{
				throw new LoggerException("The serial port is not open");
			}
		}
		#endregion

		#region utility functions
		//----------------------------------------------------------------
		/// <summary>One character per byte (ISO 8859-1).</summary>
		public static string ArrayToString(byte[] arData)
		{
			if (arData == null)
			{
				return "";
			}
			StringBuilder objText = new StringBuilder(arData.Length);
			foreach (byte b in arData)
			{
				objText.Append((char)b);
			}
			return objText.ToString();
		}

		//----------------------------------------------------------------
		/// <summary>One byte per character; a character above 0xFF becomes '?'.</summary>
		public static byte[] StringToArray(string strData)
		{
			if (strData == null)
			{
				return new byte[0];
			}
			byte[] arData = new byte[strData.Length];
			for (int i = 0; i < strData.Length; i++)
			{
				arData[i] = strData[i] <= 0xFF ? (byte)strData[i] : (byte)'?';
			}
			return arData;
		}
		#endregion
	}
}
