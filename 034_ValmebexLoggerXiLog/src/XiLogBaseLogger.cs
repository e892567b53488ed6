/*
 * Gives the XiLog drivers a shared base on top of the SMS-capable text logger. The constructor
 * registers the name, notes, MRT, TC and report replies under XiLogBaseCommandFlags values cast to
 * TextLoggerCommandFlags. The event accessors and the Get/Set methods all find these replies by
 * numeric flag value in the same response table. A getter sends a query and waits on a flag, then
 * reads that reply's LastResponseEventArgs, which the received reply stores. The Enum overloads
 * convert a driver's own flag or EE location enum by its numeric value, so drivers can pass their
 * own enums to the text logger's members.
 */
using System;
using Valmebex.Logger.SMS;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog
{
	/// <summary>
	/// The replies the XiLog base adds to the text logger's. They stay below 0x10000, where the XiLog driver's
	/// own flags start (MessageReceiveTime sits in the gap the driver leaves at 0x400000).
	/// </summary>
	[Flags]
	public enum XiLogBaseCommandFlags : ulong
	{
		/// <summary>
		/// The response table keys replies by numeric value alone, so a driver flag with one of
		/// these values would be looked up as the same reply.
		/// </summary>
		SiteDescription = 0x200,
		Notes = 0x400,
		_10BitReportMessage = 0x800,
		_11BitReportMessage = 0x1000,
		MessageReceiveTime = 0x400000
	}

	/// <summary>
	/// Base of the XiLog logger drivers: the site name, notes and message receive time (MRT) every XiLog keeps,
	/// the clock correction reply (TC), the SMS data reports, and overloads that take the driver's own flag and
	/// EE location enums.
	/// </summary>
	public abstract class XiLogBaseLogger : SMSLogger
	{
		#region Events
		//----------------------------------------------------------------
		public event NameResponseReceivedHandler NameResponseReceived
		{
			// Each event's handlers are kept on the reply's OnLoggerResponseReceivedHandler, so
			// they are called when a reply of that kind is parsed, whether it came over serial or
			// by SMS.
			add { AddHandler(XiLogBaseCommandFlags.SiteDescription, value); }
			remove { RemoveHandler(XiLogBaseCommandFlags.SiteDescription, value); }
		}

		//----------------------------------------------------------------
		public event NotesResponseReceivedHandler NotesResponseReceived
		{
			add { AddHandler(XiLogBaseCommandFlags.Notes, value); }
			remove { RemoveHandler(XiLogBaseCommandFlags.Notes, value); }
		}

		//----------------------------------------------------------------
		public event MessageReceiveTimeResponseReceivedHandler MessageReceiveTimeResponseReceived
		{
			add { AddHandler(XiLogBaseCommandFlags.MessageReceiveTime, value); }
			remove { RemoveHandler(XiLogBaseCommandFlags.MessageReceiveTime, value); }
		}

		//----------------------------------------------------------------
		public event _10BitReportMessageResponseReceivedHandler _10BitReportMessageResponseReceived
		{
			add { AddHandler(XiLogBaseCommandFlags._10BitReportMessage, value); }
			remove { RemoveHandler(XiLogBaseCommandFlags._10BitReportMessage, value); }
		}

		//----------------------------------------------------------------
		public event _11BitReportMessageResponseReceivedHandler _11BitReportMessageResponseReceived
		{
			add { AddHandler(XiLogBaseCommandFlags._11BitReportMessage, value); }
			remove { RemoveHandler(XiLogBaseCommandFlags._11BitReportMessage, value); }
		}

		//----------------------------------------------------------------
		private void AddHandler(XiLogBaseCommandFlags eFlag, Delegate objHandler)
		{
			// Delegate.Combine with a null current value returns the new handler itself, so the
			// first subscriber needs no special case.
			GetXiLogBaseResponse(eFlag).OnLoggerResponseReceivedHandler = Delegate.Combine(GetXiLogBaseResponse(eFlag).OnLoggerResponseReceivedHandler, objHandler);
		}

		//----------------------------------------------------------------
		private void RemoveHandler(XiLogBaseCommandFlags eFlag, Delegate objHandler)
		{
			// Delegate.Remove takes off the last matching handler and gives null once none is
			// left; removing one never added leaves the list as it was.
			GetXiLogBaseResponse(eFlag).OnLoggerResponseReceivedHandler = Delegate.Remove(GetXiLogBaseResponse(eFlag).OnLoggerResponseReceivedHandler, objHandler);
		}
		#endregion

		//----------------------------------------------------------------
		public XiLogBaseLogger(CommsType eCommsType)
			: base(eCommsType)
		{
			// The keys are the family's reply prefix plus a suffix; Find takes the longest key a
			// line starts with, so "R10" and "R11" stay apart.
			string strPrefix = ((ITextLogger)this).LoggerResponsePrefix;
			AddLoggerResponses(new LoggerResponse[]
			{
				new TextLoggerResponse(strPrefix + "NAME", (TextLoggerCommandFlags)XiLogBaseCommandFlags.SiteDescription, "Site Name", typeof(StringResponseEventArgs)),
				new TextLoggerResponse(strPrefix + "NOTES", (TextLoggerCommandFlags)XiLogBaseCommandFlags.Notes, "Notes", typeof(StringResponseEventArgs)),
				new TextLoggerResponse(strPrefix + "MRT", (TextLoggerCommandFlags)XiLogBaseCommandFlags.MessageReceiveTime, "Message Receive Time", typeof(MessageReceiveTimeResponseEventArgs)),
				new TextLoggerResponse(strPrefix + "TC", TextLoggerCommandFlags.SetTimeSynchronisation, "Time Correction", typeof(LoggerDateTimeResponseEventArgs)),
				new TextLoggerResponse(strPrefix + "R10", (TextLoggerCommandFlags)XiLogBaseCommandFlags._10BitReportMessage, "10 Bit Report Message", typeof(_10BitReportMessageResponseEventArgs)),
				new TextLoggerResponse(strPrefix + "R11", (TextLoggerCommandFlags)XiLogBaseCommandFlags._11BitReportMessage, "11 Bit Report Message", typeof(_11BitReportMessageResponseEventArgs))
			}, false);
		}

		//----------------------------------------------------------------
		private XiLogBaseLoggerCommandBuilder BaseCmd
		{
			// The name, notes and MRT methods call this without a null check, so the command
			// builder must be an XiLogBaseLoggerCommandBuilder.
			get { return m_objLoggerCommandBuilder as XiLogBaseLoggerCommandBuilder; }
		}

		#region Channels
		//----------------------------------------------------------------
		protected abstract int GetAnalogueChannelCount();
		/// <summary>
		/// Each driver gives its own channel counts; the two properties below only forward to
		/// these.
		/// </summary>
		protected abstract int GetDigitalChannelCount();

		//----------------------------------------------------------------
		public int NumDigitalChannels
		{
			get { return GetDigitalChannelCount(); }
		}

		//----------------------------------------------------------------
		public int NumAnalogueChannels
		{
			get { return GetAnalogueChannelCount(); }
		}
		#endregion

		#region Flag overloads
		//----------------------------------------------------------------
		/// <summary>The reply registered under any of the flag enums (text, XiLog base or driver flags).</summary>
		protected TextLoggerResponse GetTextResponse(Enum eFlag)
		{
			// The Enum indexer turns the flag into its ulong value, so XiLogBaseCommandFlags.Notes
			// and (TextLoggerCommandFlags)0x400 find the same reply. The result is null when
			// nothing is registered or the reply is not a TextLoggerResponse.
			return m_objResponses[eFlag] as TextLoggerResponse;
		}

		//----------------------------------------------------------------
		protected TextLoggerResponse GetXiLogBaseResponse(Enum eFlag)
		{
			// Looks replies up the same way as GetTextResponse; the base's own methods and event
			// accessors use this name.
			return m_objResponses[eFlag] as TextLoggerResponse;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Sends a command and waits for the reply of any flag enum. A TextLoggerCommandFlags goes through the
		/// (overridable) SendCommand(string, TextLoggerCommandFlags); the other flags straight to the text logger's.
		/// </summary>
		public bool SendCommand(string strCommand, Enum eCommandToWaitFor)
		{
			// Only a boxed TextLoggerCommandFlags matches here. A driver flag with the same value
			// takes the other path and skips any override.
			if (eCommandToWaitFor is TextLoggerCommandFlags)
			{
				// through TextLogger's member, as a call here would come back to this overload
				return ((TextLogger)this).SendCommand(strCommand, (TextLoggerCommandFlags)eCommandToWaitFor);
			}
			// A driver or base flag is passed by its number:
			// XiLogBaseCommandFlags.MessageReceiveTime becomes (TextLoggerCommandFlags)0x400000.
			// The base call is not virtual, so overrides in drivers are not used.
			return base.SendCommand(strCommand, (TextLoggerCommandFlags)Convert.ToUInt64(eCommandToWaitFor));
		}

		//----------------------------------------------------------------
		public bool WaitForCommand(Enum eCommandFlag)
		{
			// Converted by numeric value like SendCommand, so the wait looks for the reply
			// registered under that value.
			return base.WaitForCommand((TextLoggerCommandFlags)Convert.ToUInt64(eCommandFlag));
		}
		#endregion

		#region EE memory by family location
		//----------------------------------------------------------------
		private static LoggerEEMemoryLocations ToLocation(Enum eAddress)
		{
			// Convert.ToUInt32 throws OverflowException for an enum value outside the uint range,
			// such as a negative one.
			return (LoggerEEMemoryLocations)Convert.ToUInt32(eAddress);
		}

		/// <summary>
		/// These let each driver pass its own EE location enum; the location is only the enum's
		/// number, so it must match a LoggerEEMemoryLocations value.
		/// </summary>
		protected string ReadEEString(Enum eAddress, int iMaxLength, bool bCheckForPrintableChars) { return base.ReadEEString(ToLocation(eAddress), iMaxLength, bCheckForPrintableChars); }
		protected byte ReadEEByte(Enum eAddress) { return base.ReadEEByte(ToLocation(eAddress)); }
		protected UInt16 ReadEEWord(Enum eAddress) { return base.ReadEEWord(ToLocation(eAddress)); }
		protected UInt32 ReadEEDWord(Enum eAddress) { return base.ReadEEDWord(ToLocation(eAddress)); }
		protected bool WriteEEString(Enum eAddress, int iMaxLength, string strValue) { return base.WriteEEString(ToLocation(eAddress), iMaxLength, strValue); }
		protected bool WriteEEByte(Enum eAddress, byte bValue) { return base.WriteEEByte(ToLocation(eAddress), bValue); }
		protected bool WriteEEWord(Enum eAddress, UInt16 iValue) { return base.WriteEEWord(ToLocation(eAddress), iValue); }
		protected bool WriteEEDWord(Enum eAddress, UInt32 iValue) { return base.WriteEEDWord(ToLocation(eAddress), iValue); }
		#endregion

		#region Name, notes, message receive time
		//----------------------------------------------------------------
		/// <summary>The site name stored in the logger; "" when it does not answer (and over SMS, where the answer comes later).</summary>
		public string GetLoggerName()
		{
			return GetStringSetting(BaseCmd.QueryLoggerNameCommand(), XiLogBaseCommandFlags.SiteDescription);
		}

		//----------------------------------------------------------------
		/// <summary>Stores the site name; over serial true when the logger echoes the new name. A name a logger cannot store throws.</summary>
		public bool SetLoggerName(string strName)
		{
			// The name is checked before anything is sent, so a bad name reaches neither the
			// logger nor the SMS link.
			if (!IsValidSiteName(strName))
			{
				// The message names the site through the ILogger interface, with no inner
				// exception.
				throw new LoggerException(((ILogger)this).SiteDesc, "Invalid site name: " + strName, null);
			}
			return SetStringSetting(BaseCmd.SetLoggerNameCommand(strName), XiLogBaseCommandFlags.SiteDescription, strName);
		}

		//----------------------------------------------------------------
		public string GetLoggerNotes()
		{
			return GetStringSetting(BaseCmd.QueryLoggerNotesCommand(), XiLogBaseCommandFlags.Notes);
		}

		//----------------------------------------------------------------
		public bool SetLoggerNotes(string strNotes)
		{
			// The echo is compared with the notes after double quotes become single quotes, so
			// that is the text the logger must echo back. strNotes must not be null.
			return SetStringSetting(BaseCmd.SetLoggerNotesCommand(strNotes), XiLogBaseCommandFlags.Notes, strNotes.Replace("\"", "'"));
		}

		//----------------------------------------------------------------
		public void SetMessageReceiveTime(TimeSpan tsReceiveTime, bool bEnabled)
		{
			// The result of the send is not returned, so a caller cannot tell whether the logger
			// answered.
			SendCommand(BaseCmd.SetMessageReceiveTimeCommand(tsReceiveTime, bEnabled), XiLogBaseCommandFlags.MessageReceiveTime);
		}

		//----------------------------------------------------------------
		/// <summary>False (time TimeSpan.MaxValue, disabled) when there is no answer.</summary>
		public bool GetMessageReceiveTime(out TimeSpan tsReceiveTime, out bool bEnabled)
		{
			// The outs get their "no answer" values first, so every path leaves them assigned.
			tsReceiveTime = TimeSpan.MaxValue;
			bEnabled = false;
			if (SendCommand(BaseCmd.QueryMessageReceiveTimeCommand(), XiLogBaseCommandFlags.MessageReceiveTime))
			{
				// The reply's stored arguments are read only after the wait succeeded; a reply of
				// another arguments type counts as no answer.
				MessageReceiveTimeResponseEventArgs objResponse = GetXiLogBaseResponse(XiLogBaseCommandFlags.MessageReceiveTime).LastResponseEventArgs as MessageReceiveTimeResponseEventArgs;
				if (objResponse != null)
				{
					tsReceiveTime = objResponse.ReceiveTime;
					bEnabled = objResponse.Enabled;
					return true;
				}
			}
			return false;
		}

		//----------------------------------------------------------------
		private string GetStringSetting(string strCommand, XiLogBaseCommandFlags eFlag)
		{
			// over SMS the command goes out and the answer comes later, as an event
			if (SendCommand(strCommand, eFlag) && IsSerial)
			{
				// The value comes from the last reply of this kind that was parsed and stored.
				StringResponseEventArgs objResponse = GetXiLogBaseResponse(eFlag).LastResponseEventArgs as StringResponseEventArgs;
				if (objResponse != null)
				{
					return objResponse.Value;
				}
			}
			// An empty name or notes and a missing answer both give "".
			return "";
		}

		//----------------------------------------------------------------
		private bool SetStringSetting(string strCommand, XiLogBaseCommandFlags eFlag, string strExpected)
		{
			if (!SendCommand(strCommand, eFlag))
			{
				// A failed send or wait is false on every link.
				return false;
			}
			// Off serial the echo comes back later as an SMS, so true here only means the command
			// went out.
			if (!IsSerial)
			{
				return true;
			}
			StringResponseEventArgs objResponse = GetXiLogBaseResponse(eFlag).LastResponseEventArgs as StringResponseEventArgs;
			// The comparison is exact and case-sensitive: SetLoggerName("Pump 1") is true only
			// when the echoed value is "Pump 1".
			return objResponse != null && objResponse.Value == strExpected;
		}
		#endregion
	}
}
