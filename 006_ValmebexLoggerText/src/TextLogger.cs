/*
 * Adds a line-based text protocol on top of the base logger: the constructor registers eight
 * response entries, each keyed by a command flag and matched by the subclass's response prefix
 * plus a short code. The public events do not keep their own handler lists; they attach to the
 * delegate held on the matching entry. Outgoing commands get the transmit prefix added. Incoming
 * lines are read from the serial port and checked for an error code after the error prefix, and
 * the last command is sent again when a slave logger fault is reported. The higher-level methods
 * build a command with the command builder, send it while waiting for one response flag, then read
 * that entry's LastResponseEventArgs.
 */
using DalleRex.CommonLib;
using Valmebex.SerialComms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Valmebex.Logger.Text
{
    ///<Summary>Base class for all "Text" based loggers that inherit from ILoggerComms.
    /// It conforms to serial/modem conventions, eg it has LI, RAMR, EER, DT etc.
    /// primarily derived from AT command set.
    /// ITextLogger is considered a base interface for all the other text loggers
    /// as it supplies all the common functions.
    /// </summary>
    public class TextLogger : Logger, ILoggerComms
    {
        #region Events
        /// <summary>
        /// This event occurs when sleep command response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger Sleep 'SLEEP' response has been received by the PC.")]
        public event SleepReceivedHandler SleepResponseReceived
        {
            // Handlers are stored on the Sleep response entry found by GetTextResponse, so this
            // works only after the constructor has registered that entry. Delegate.Combine with a
            // null current value simply returns the new handler.
            add { GetTextResponse(TextLoggerCommandFlags.Sleep).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.Sleep).OnLoggerResponseReceivedHandler, value); }
            // Delegate.Remove returns the list unchanged if the handler was never added, and
            // returns null once the last handler is removed.
            remove { GetTextResponse(TextLoggerCommandFlags.Sleep).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.Sleep).OnLoggerResponseReceivedHandler, value); }
        }
        /// <summary>
        /// This event occurs when signal test response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger Signal test 'SIGRES' response has been received by the PC.")]
        public event SignalTestResultsResponseReceivedHandler SignalTestResultsResponseReceived
        {
            // SIGRES replies go to their own entry, separate from the SIGTST entry used by
            // SignalTestResponseReceived.
            add { GetTextResponse(TextLoggerCommandFlags.SignalTestResults).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.SignalTestResults).OnLoggerResponseReceivedHandler, value); }
            remove {
                GetTextResponse(TextLoggerCommandFlags.SignalTestResults).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.SignalTestResults).OnLoggerResponseReceivedHandler, value);
            }
        }
        /// <summary>
        /// This event occurs when signal test response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger Signal test 'SIGTST' response has been received by the PC.")]
        public event SignalTestResponseReceivedHandler SignalTestResponseReceived
        {
            // Same pattern as the other events: the handler is combined into the SignalTest
            // entry's delegate.
            add { GetTextResponse(TextLoggerCommandFlags.SignalTest).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.SignalTest).OnLoggerResponseReceivedHandler, value); }
            remove { GetTextResponse(TextLoggerCommandFlags.SignalTest).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.SignalTest).OnLoggerResponseReceivedHandler, value); }
        }
        /// <summary>
        /// This event occurs when logger date time response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger Date & Time 'DT' response has been received by the PC.")]
        public event LoggerDateTimeResponseReceivedHandler LoggerDateTimeResponseReceived
        {
            // The DT entry receives replies to both the date/time query and the set command, so
            // handlers fire for both.
            add { GetTextResponse(TextLoggerCommandFlags.LoggerDateTime).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.LoggerDateTime).OnLoggerResponseReceivedHandler, value); }
            remove { GetTextResponse(TextLoggerCommandFlags.LoggerDateTime).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.LoggerDateTime).OnLoggerResponseReceivedHandler, value); }
        }
        /// <summary>
        /// This event occurs when EE memory response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger EE Memory Read 'EER' response has been received by the PC.")]
        public event MemReadResponseReceivedHandler EEMemReadResponseReceived
        {
            // Shares its handler type with RAMMemReadResponseReceived but attaches to the EERead
            // entry, which also receives the echo of EE writes.
            add { GetTextResponse(TextLoggerCommandFlags.EERead).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.EERead).OnLoggerResponseReceivedHandler, value); }
            remove { GetTextResponse(TextLoggerCommandFlags.EERead).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.EERead).OnLoggerResponseReceivedHandler, value); }
        }
        /// <summary>
        /// This event occurs when logger information response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger Information 'LI' response has been received by the PC.")]
        public event LoggerInformationResponseReceivedHandler LoggerInformationResponseReceived
        {
            // The LI entry is queried during Connect with events suppressed, so handlers added
            // here do not see that verification read.
            add { GetTextResponse(TextLoggerCommandFlags.LoggerInformation).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.LoggerInformation).OnLoggerResponseReceivedHandler, value); }
            remove { GetTextResponse(TextLoggerCommandFlags.LoggerInformation).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.LoggerInformation).OnLoggerResponseReceivedHandler, value); }
        }
        /// <summary>
        /// This event occurs when RAM memory response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger RAM Memory Read 'RAMR' response has been received by the PC.")]
        public event MemReadResponseReceivedHandler RAMMemReadResponseReceived
        {
            // RAM reads and RAM writes are both answered on this entry, so handlers fire for both.
            add { GetTextResponse(TextLoggerCommandFlags.RAMRead).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.RAMRead).OnLoggerResponseReceivedHandler, value); }
            remove {
                GetTextResponse(TextLoggerCommandFlags.RAMRead).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.RAMRead).OnLoggerResponseReceivedHandler, value);
            }
        }

        /// <summary>
        /// This event occurs when commissioning mode response has been received from the logger.
        /// </summary>
        [Category("Logger Events"),
         Description("Called when the Logger Commissioning Mode 'CM' response has been received by the PC.")]
        public event CommissioningModeResponseReceivedHandler CommissioningModeResponseReceived
        {
            // Attached to the CM entry, which answers both the commissioning mode query and the
            // set command.
            add { GetTextResponse(TextLoggerCommandFlags.CommissioningMode).OnLoggerResponseReceivedHandler = Delegate.Combine(GetTextResponse(TextLoggerCommandFlags.CommissioningMode).OnLoggerResponseReceivedHandler, value); }
            remove { GetTextResponse(TextLoggerCommandFlags.CommissioningMode).OnLoggerResponseReceivedHandler = Delegate.Remove(GetTextResponse(TextLoggerCommandFlags.CommissioningMode).OnLoggerResponseReceivedHandler, value); }
        }
        #endregion

        #region private varible & properties
        /// <summary>
        /// Held as bytes in m_arLastCommandSent and converted on each access.
        /// GetNextTextLoggerResponse sends this text again on a slave logger fault, and clears it
        /// after every completed read so that a later fault cannot resend an old command.
        /// </summary>
        private string LastCommandSent
        {
            get
            {
                return ArrayToString(m_arLastCommandSent);
            }
            set
            {
                m_arLastCommandSent = StringToArray(value);
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// All setup runs inside one try. Any failure, including the interface check, is shown in a
        /// modeless message box and the constructor returns normally, leaving the responses
        /// unregistered and the port unconfigured.
        /// </summary>
        public TextLogger(CommsType eCommsType)
            : base(eCommsType)
        {
            try
            {
                // The test uses the runtime object, so it passes when a derived class implements
                // ITextLogger. The prefixes below are read from that derived object while the base
                // constructor is still running, so they must not depend on anything the derived
                // constructor body assigns.
                if (!(this is ITextLogger))
                {
                    throw new Exception("All text loggers must inherit from ITextLogger");
                }
                // Each entry pairs the text to match with a command flag, a display description
                // and the event-args type to build. If the response prefix were "+", the first
                // entry would match "+LI".
                LoggerResponse[] aLoggerResponses = new LoggerResponse[]
		{
		    new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "LI",
									TextLoggerCommandFlags.LoggerInformation,
									"Logger Information",typeof(LoggerInformationResponseEventArgs)),
		    new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "EER",
									TextLoggerCommandFlags.EERead,
									"EE Read Response",typeof(MemReadResponseEventArgs)),
		    new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "RAMR",
									TextLoggerCommandFlags.RAMRead,
									"RAM Read Response",typeof(MemReadResponseEventArgs)),
		    new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "DT",
									TextLoggerCommandFlags.LoggerDateTime,
									"Logger Date / Time",typeof(LoggerDateTimeResponseEventArgs)),
		    new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "CM",
									TextLoggerCommandFlags.CommissioningMode,
									"Commissioning Mode",typeof(BooleanResponseEventArgs)),
		    new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "SIGTST",
									TextLoggerCommandFlags.SignalTest,
									"Signal Test",typeof(SignalTestResponseEventArgs)),
		    new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "SIGRES",
									TextLoggerCommandFlags.SignalTestResults,
									"Signal Test Results",typeof(SignalTestResultsResponseEventArgs)),
			new TextLoggerResponse((this as ITextLogger).LoggerResponsePrefix + "SLEEP",
									TextLoggerCommandFlags.Sleep,
									"Sleep",typeof(SleepResponseEventArgs))
		};
                // This registration must come before any event accessor or GetTextResponse call,
                // because they all look entries up by flag.
                AddLoggerResponses(aLoggerResponses, false);
                // Only a serial connection gets port settings here; other comms types keep
                // whatever the base class set up.
                switch (this.CommsType)
                {
                    case CommsType.Serial:
                        {
                            SerialPort.OutputConsoleText = true;
                            SerialPort.BinaryData = false;
                            SerialPort.DeviceHasDuplexResponse = false;
                            // Every outgoing string ends with CR, and incoming text is split into
                            // responses at LF.
                            SerialPort.OutgoingStringTerminator = string.Format("{0}", CR);
                            SerialPort.IncomingStringTerminator = string.Format("{0}", LF);
                            // Characters are mapped through the port's GSM character set table in
                            // both directions.
                            SerialPort.CharSetLookupTable = Valmebex.SerialComms.SerialPort.GSMCharSetLookupTable;
                            SerialPort.DiagnosticsForm.CR2CRLF = true;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so callers cannot detect a failed construction
                // from the constructor call.
                ModelessMessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region ILoggerComms Members

        /// <summary>
        /// The interface member forwards to a protected virtual method so that derived loggers can
        /// replace the wake-up sequence.
        /// </summary>
        bool ILoggerComms.SendLoggerWakeUp()
        {
            return SendLoggerWakeUpEx();
        }

        /// <summary>
        /// Sends two CRs, then makes up to three attempts of a '#' sequence, each followed by a
        /// read. It returns true as soon as any reply text arrives, and false if all three attempts
        /// time out or read nothing.
        /// </summary>
        protected virtual bool SendLoggerWakeUpEx()
        {
            bool success = false;
            TimeoutFlag objTimeoutFlag = new TimeoutFlag((int)(this.SerialPort.TimeoutPeriod * 1000));
            // make sure we get a reply...
            try
            {

                try
                {
                    // Timeouts on these single-character sends are swallowed, and their results
                    // are overwritten by the retry loop below.
                    success = SerialPort.SendChar(CR);
                    success = SerialPort.SendChar(CR);
                }
                catch (SCTimeoutException)
                {
                }
                // we have to perform the '#' sequence because there are no end-of-data
                // chars ('\r' or '\n')
                int iRetries = 3;
                // The post-decrement test runs the body three times: it sees 3, 2 and 1, then
                // stops at 0.
                while (iRetries-- > 0)
                {
                    try
                    {
                        // The 100 ms pauses before and after the send give the logger time to
                        // react before the reply is read.
                        Thread.Sleep(100);
                        // Builds three '#' characters followed by CR and LF, so the line has the
                        // LF the incoming terminator needs.
                        string strCmd = string.Format("{0}{0}{0}{1}{2}", '#', CR, LF);
                        success = SerialPort.SendString(strCmd);
                        Thread.Sleep(100);
                        if (success)
                        {
                            // atempt to read return data...
                            if (((ILoggerComms)this).GetNextResponse(null).Length > 0)
                            {
                                success = true;
                                // Flushes whatever remains of the wake-up reply so it is not read
                                // as the answer to the next command.
                                SerialPort.FlushPort();
                                break;
                            }
                            else
                            {
                                // got no data back
                                success = false;
                            }
                        }
                    }
                    catch (SCTimeoutException)
                    {
                        // A timeout on one attempt counts as a failed attempt, and the loop
                        // carries on while retries remain.
                        success = false;
                    }
                }
            }
            catch (TextLoggerResponseException ex)
            {
                // A CommandNotSupported error reply still counts as a successful wake-up. Any
                // other logger error leaves this method.
                if (ex.LoggerError == LoggerResponseError.CommandNotSupported)
                {
                    success = true;
                }
                else
                {
                    throw ex;
                }
            }
            return success;
        }

        /// <summary>
        /// The null timeout flag means a resend after a slave fault restarts no timer. The reply
        /// size is treated as known, so the plain ReadString overload is used.
        /// </summary>
        byte[] ILoggerComms.GetNextResponse(TimeoutFlag objTimeoutFlag)
        {
            return GetNextTextLoggerResponse(objTimeoutFlag, true);
        }

        /// <summary>
        /// Replaces the caller's flag with a fresh one. TimeoutPeriod is in seconds and is scaled
        /// to milliseconds, so 2.5 becomes 2500.
        /// </summary>
        byte[] ILoggerComms.GetNextResponse(ref TimeoutFlag objTimeoutFlag, bool a_blnKnownResponseSize)
        {
            objTimeoutFlag = new TimeoutFlag((int)(this.SerialPort.TimeoutPeriod * 1000));
            return GetNextTextLoggerResponse(objTimeoutFlag, a_blnKnownResponseSize);
        }

        /// <summary>
        /// Cuts off everything before the first occurrence of the response prefix, such as an
        /// echoed command line, and writes the shortened array back through the ref parameter. When
        /// the prefix is not found, the array is left untouched and false is returned.
        /// </summary>
        bool ILoggerComms.RemoveSendCommand(ref byte[] arResponse)
        {
            string strResponse = ArrayToString(arResponse);
            int iEndOfCommand = strResponse.IndexOf((this as ITextLogger).LoggerResponsePrefix);
            if (iEndOfCommand > -1)
            {
                // discard the [{LOGGER_SEND_PREFIX}xxxxxxxxxxxx]<CR> part of text
                strResponse = strResponse.Remove(0, iEndOfCommand);
                arResponse = StringToArray(strResponse);
                return true;
            }
            else
            {
                return false;
            }
        }

        bool ILoggerComms.IsCommandResponse(byte[] arResponse)
        {
            // Works on a clone so that masking the first byte does not change the caller's buffer.
            byte[] arTemp = (byte[])arResponse.Clone();
            if (arTemp.Length > 0)
            {
                // Clears only the top bit of the first byte, so 0xAB becomes 0x2B, before the
                // prefix comparison.
                arTemp[0] &= 0x7F;
            }
            string strResponse = ArrayToString(arTemp);
            // A line counts as a command response if it starts with either the normal response
            // prefix or the error prefix.
            return strResponse.StartsWith((this as ITextLogger).LoggerResponsePrefix) ||
                   strResponse.StartsWith((this as ITextLogger).LoggerResponseErrorPrefix);
        }

        #endregion
        #region Private Logger Methods
        /// <summary>
        /// Waits for and returns the next response from the logger.
        /// </summary>
        private byte[] GetNextTextLoggerResponse(TimeoutFlag objTimeoutFlag, bool a_blnKnownResponseSize)
        {
            string strData = "";
            switch (this.CommsType)
            {
                case CommsType.Serial:
                    {
                        // The fault retry budget is SlaveLoggerFaultRetries resends. The next
                        // fault after that throws.
                        int Retries = SlaveLoggerFaultRetries;
                        LoggerResponseError eError = LoggerResponseError.OK;
                        do
                        {
                            // read the response text
                            if (a_blnKnownResponseSize)
                            {
                                // With a known reply size, the plain ReadString overload is used.
                                // Otherwise the two-argument overload is used.
                                strData = SerialPort.ReadString();
                            }
                            else
                            {
                                strData = SerialPort.ReadString(800, false);
                            }
                            // check the retrieved data for any errors as if we get a slave logger error
                            // we want to resend the last command...
                            Exception ex = null;
                            // Only the error code matters here; the exception from the out
                            // parameter is discarded, so normal error replies are returned as data
                            // rather than thrown.
                            eError = (LoggerResponseError)(CheckResponseForErrors(StringToArray(strData), out ex));
                            // special processing for slave logger fault condition
                            if (eError == LoggerResponseError.SlaveLoggerFault && LastCommandSent != "")
                            {
                                // Post-decrement means a budget of 2 allows two resends, and the
                                // third fault throws.
                                if (Retries-- > 0)
                                {
                                    System.Threading.Thread.Sleep(500);
                                    // Waits 500 ms, then sends again whatever LastCommandSent
                                    // holds.
                                    SerialPort.SendString(LastCommandSent);
                                    if (objTimeoutFlag != null)
                                    {
                                        // When the caller supplied a timeout flag, it is restarted
                                        // so the resent command gets a full timeout period.
                                        objTimeoutFlag.Start(SerialPort.TimeoutPeriod);
                                    }
                                    // Keeps strData non-empty so the loop condition still holds
                                    // and the next pass reads the reply to the resent command.
                                    strData = (this as ITextLogger).LoggerTransmitPrefix;
                                }
                                else
                                {
                                    // The retry budget is spent, so the fault is raised with the
                                    // site description.
                                    throw new TextLoggerResponseException((this as ILogger).SiteDesc, eError);
                                }
                            }
                        } while (strData.Length > 0 && eError == LoggerResponseError.SlaveLoggerFault);
                        // Cleared after every completed serial read, whatever the outcome.
                        LastCommandSent = "";
                        break;
                    }
                default:
                    {
                        // Only serial connections can read responses this way; every other comms
                        // type throws.
                        throw new LoggerException("GetNextResponse is only available for a serial connection");
                    }
            }
            return StringToArray(strData);
        }

        /// <summary>
        /// Takes a logger serial comms response packet and checks if it's an
        /// error response. Returns the error code found in the response.
        /// </summary>
        /// <param name="strResp">
        /// The string retrieved from the logger serial port looking
        /// for a response. The serial port has to be set up for the
        /// text reponse mode.
        /// </param>
        public LoggerResponseError CheckResponseForErrors(string strResp, bool throwException)
        {
            Exception ex = null;
            int err = CheckResponseForErrors(StringToArray(strResp), out ex);
            if(throwException && ex != null)
            {
                throw ex;
            }
            return (LoggerResponseError)err;
        }

        /// <summary>
        /// Looks for the error prefix anywhere in the response and converts all the text after it
        /// to an integer code. If the error prefix were "ERR", the text "ERR12" would give code 12
        /// plus a matching exception. A prefix at the very end, or a tail that will not convert,
        /// returns OK with ex left null.
        /// </summary>
        protected override int CheckResponseForErrors(byte[] arResponse, out Exception ex)
        {
            ex = null;
            LoggerResponseError eError = LoggerResponseError.OK;
            string strResponse = ArrayToString(arResponse);
            // An object without ITextLogger has no error prefix to look for, so it always reports
            // OK.
            if (this is ITextLogger)
            {
                string strErrIndicator = (this as ITextLogger).LoggerResponseErrorPrefix;
                int iStartPos = strResponse.IndexOf(strErrIndicator);
                if (iStartPos != -1)
                {
                    // move it on to the start of the code
                    iStartPos += strErrIndicator.Length;

                    // error code - need to parse it
                    if (iStartPos < strResponse.Length)
                    {
                        // next char MUST be digit!
                        try
                        {
                            // Convert.ToInt32 throws on text that is not a plain integer. That is
                            // caught below, leaving eError at OK.
                            eError = (LoggerResponseError)(Convert.ToInt32(strResponse.Substring(iStartPos)));
                            ex = new TextLoggerResponseException((this as ILogger).SiteDesc, eError);
                        }
                        catch
                        {
                            // do nothing
                        }
                    }
                }
            }
            return (int)eError;
        }

        /// <summary>
        /// The event args get the whole response as text plus the response prefix, so they can
        /// locate the payload after the prefix.
        /// </summary>
        protected override LoggerResponseEventArgs CreateLoggerResponseEventArgs(string strSiteName, PhoneNumber a_objPhoneNumber, byte[] arResponse, DateTime dtReceived)
        {
            return new TextLoggerResponseEventArgs(strSiteName, a_objPhoneNumber, ArrayToString(arResponse), (this as ITextLogger).LoggerResponsePrefix, dtReceived);
        }

        #region utility functions
        /// <summary>
        /// Swaps '.' for the current culture's decimal separator, then parses with the current
        /// culture. Under a culture that uses ',', "3.5" becomes "3,5" and parses as 3.5. An empty
        /// string gives 0.0 only when bAllowEmptyString is set; otherwise double.Parse throws
        /// FormatException.
        /// </summary>
        public static double EnglishDoubleParse(string strValue, bool bAllowEmptyString)
        {
            if (bAllowEmptyString && (strValue == ""))
            {
                return 0.0;
            }
            else
            {
                return double.Parse(strValue.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }
        }

        /// <summary>
        /// Reads the digits right to left, moving each digit's value 4 more bits to the left each
        /// time. For "0x1F", the upper-cased prefix is skipped, F adds 15 and 1 adds 16, giving 31.
        /// A non-hex character gives index -1, which becomes a negative shifted value that
        /// Convert.ToUInt32 rejects with OverflowException.
        /// </summary>
        public static uint FromHexValue(string strHexValue)
        {
            int iOffset = 0;
            int iStart = 0;
            strHexValue = strHexValue.ToUpper();
            if (strHexValue.StartsWith("0X"))
            {
                iStart = 2;
            }
            UInt32 uiValue = 0;
            for (int i = strHexValue.Length - 1; i >= iStart; i--)
            {
                uiValue = uiValue | Convert.ToUInt32("0123456789ABCDEF".IndexOf(strHexValue[i]) << iOffset);
                iOffset += 4;
            }
            return uiValue;
        }
        #endregion
        #endregion
        #region Lowlevel Text Logger Commands
        private TextLoggerCommandBuilder GetLoggerCommandBuilder()
        {
            // The `as` cast returns null if the builder held by the base class is not a
            // TextLoggerCommandBuilder, and every command method below calls through this result.
            return m_objLoggerCommandBuilder as TextLoggerCommandBuilder;
        }

        protected override byte[] PrepareCommandForSending(byte[] arBuffer)
        {
            // Every outgoing command goes through here to have the transmit prefix added in front
            // of its text.
            return StringToArray((this as ITextLogger).LoggerTransmitPrefix + ArrayToString(arBuffer));
        }

        /// <summary>
        /// Overrides default action to add in some
        /// Text logger specific checks.
        /// </summary>
        protected override void TestCommands()
        {
            // After the base checks, it reads the date/time, information and commissioning mode.
            // It then sets the clock to the PC's local time and writes back the mode it just read,
            // so the mode ends up as it was.
            base.TestCommands();
            GetLoggerDateTime();
            LoggerInformationResponseEventArgs objLoggerInformation;
            GetLoggerInformation(out objLoggerInformation);
            bool bCommMode = GetCommissioningMode();
            SetLoggerDateTime(DateTime.Now);
            SetCommissioningMode(bCommMode);
        }

        protected virtual int GetNumSecondsRequiredForSoftwareReset()
        {
            // Derived loggers must override this. ResetLogger calls it first, so without an
            // override a reset throws before any command is sent.
            throw new LoggerException("This function should be overriden");
        }

        /// <summary>
        /// Returns the specific text response that is associated with eFlag.
        /// </summary>
        /// <param name="eFlag">
        /// The type of response required.
        /// </param>
        /// <returns>
        /// The TextLoggerResponse object that stores the specific response details
        /// for the specific command.
        /// </returns>
        protected TextLoggerResponse GetTextResponse(TextLoggerCommandFlags eFlag)
        {
            // Converts the text flag to the base flag type to index m_objResponses. The lookup
            // works only if both enums use the same numeric values as the flags given at
            // registration.
            return m_objResponses[(LoggerCommandFlags)eFlag] as TextLoggerResponse;
        }

        public bool IsSerial
        {
            get
            {
                // True only for serial connections. SetCommissioningMode uses this to choose
                // between a single send and its serial retry loop.
                return this.CommsType == CommsType.Serial;
            }
        }

        #region overloaded send command methods

        /// <summary>
        /// The string overloads only convert the command text to bytes and pass it on to the
        /// matching base overload.
        /// </summary>
        public virtual bool SendCommand(string strCommand, string strDescription)
        {
            return base.SendCommand(StringToArray(strCommand), strDescription);
        }

        public virtual bool SendCommand(string strCommand, TextLoggerCommandFlags eCommandToWaitFor)
        {
            // No description is given, so this overload passes an empty one.
            return base.SendCommand(StringToArray(strCommand), "", (LoggerCommandFlags)eCommandToWaitFor);
        }

        public virtual bool SendCommand(string strCommand, string strDescription, TextLoggerCommandFlags eCommandToWaitFor)
        {
            return base.SendCommand(StringToArray(strCommand), strDescription, (LoggerCommandFlags)eCommandToWaitFor);
        }

        public virtual bool SendCommand(string strCommand, string strDescription, TextLoggerCommandFlags eCommandToWaitFor, bool a_blnKnownResponseSize)
        {
            // The extra flag selects which ReadString overload GetNextTextLoggerResponse uses for
            // the reply.
            return base.SendCommand(StringToArray(strCommand), strDescription, (LoggerCommandFlags)eCommandToWaitFor, a_blnKnownResponseSize);
        }

        public override bool SendCommand(byte[] arCommand, string strDescription)
        {
            return base.SendCommand(arCommand, strDescription);
        }

        public override bool SendCommand(byte[] arCommand, LoggerCommandFlags eCommandToWaitFor)
        {
            return base.SendCommand(arCommand, eCommandToWaitFor);
        }

        public override bool SendCommand(byte[] arCommand, string strDescription, LoggerCommandFlags eCommandToWaitFor)
        {
            return base.SendCommand(arCommand, strDescription, eCommandToWaitFor);
        }
        #endregion

        public bool WaitForCommand(TextLoggerCommandFlags eCommandFlag)
        {
            // Assumes the reply size is known, as GetNextResponse(TimeoutFlag) also does.
            return base.WaitForCommand((LoggerCommandFlags)eCommandFlag, true);
        }

        public bool WaitForCommand(TextLoggerCommandFlags eCommandFlag, bool a_blnKnownResponseSize)
        {
            return base.WaitForCommand((LoggerCommandFlags)eCommandFlag, a_blnKnownResponseSize);
        }

        #region Connect
        public override bool Connect(IWin32Window owner, int iPortNo)
        {
            // Shows the wait cursor for the whole connect and verify sequence, and puts the
            // caller's cursor back in the finally block.
            Cursor objCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // A successful base connection is then checked by asking the logger for its
            // information.
            bool bSuccess = base.Connect(owner, iPortNo);
            bool bPreviousMultiThreadingSetting = UseMultiThreadingForResponseEvents;
            // Response events run on this thread while the check runs; the caller's setting is
            // restored in the finally block.
            UseMultiThreadingForResponseEvents = false;
            try
            {
                if (bSuccess)
                {
                    // Events are suppressed so subscribers do not see the verification query, and
                    // the finally block turns them back on.
                    m_bSupressEvents = true;
                    try
                    {
                        LoggerInformationResponseEventArgs objInformation;
                        GetLoggerInformation(out objInformation);
                        // A missing reply means the logger did not answer as a text logger, so the
                        // connection is reported as failed.
                        if (objInformation == null)
                        {
                            bSuccess = false;
                        }
                    }
                    catch
                    {
                        // Any exception from the information query is turned into a false result
                        // instead of leaving Connect.
                        bSuccess = false;
                    }
                    finally
                    {
                        m_bSupressEvents = false;
                    }
                }
            }
            finally
            {
                UseMultiThreadingForResponseEvents = bPreviousMultiThreadingSetting;
                Cursor.Current = objCursor;
            }
            return bSuccess;
        }

        #endregion
        public override void Disconnect()
        {
            base.Disconnect();
            // Drops the cached LI reply so information from this connection is not read back after
            // a later connect.
            GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs = null;

        }

        #region memory read/write commands
        /// <summary>
        /// A page of zero or more selects a RAM read on that page. Any negative page selects an EE
        /// read, with the address cast to an EE location so it can be described in the log text.
        /// The data comes from the matching response entry's buffer; null is returned when the send
        /// fails.
        /// </summary>
        protected virtual byte[] ReadMemory(uint iAddress, int iDataLength, int iRAMPage)
        {
            string strText = string.Format("TX: Reading {0} memory{1}", iRAMPage >= 0 ? "RAM" : "EE", iRAMPage < 0 ? string.Format(" ({0})", (this as ITextLogger).GetEEDesc((LoggerEEMemoryLocations)iAddress)) : "");
            byte[] arData = null;
            if (SendCommand(iRAMPage >= 0 ? GetLoggerCommandBuilder().QueryRAMMemoryCommand(iAddress, iDataLength, iRAMPage) : GetLoggerCommandBuilder().QueryEEMemoryCommand((LoggerEEMemoryLocations)iAddress, iDataLength), strText, (TextLoggerCommandFlags)(iRAMPage >= 0 ? TextLoggerCommandFlags.RAMRead : TextLoggerCommandFlags.EERead)))
            {
                // The reply is read from the entry's cached event args, which the base SendCommand
                // is expected to have filled while waiting for this flag.
                arData = (((GetTextResponse((TextLoggerCommandFlags)(iRAMPage >= 0 ? TextLoggerCommandFlags.RAMRead : TextLoggerCommandFlags.EERead)).LastResponseEventArgs) as MemReadResponseEventArgs).Buffer);
            }
            return arData;
        }
        /// <summary>
        /// Only -1 selects EE memory here; any other page value, including other negatives, takes
        /// the RAM branch. After a successful send, the bytes the logger echoes back are compared
        /// with the bytes written.
        /// </summary>
        protected virtual bool WriteMemory(uint iAddress, int iDataLength, int iRAMPage, byte[] arData)
        {
            string strText = string.Format("TX: Write to {0} memory{1}", iRAMPage >= 0 ? "RAM" : "EE", iRAMPage < 0 ? string.Format(" ({0})", (this as ITextLogger).GetEEDesc((LoggerEEMemoryLocations)(iAddress))) : "");
            bool bSucceeded = false;
            if (iRAMPage == -1)
            {
                // EE Memory
                if (SendCommand(GetLoggerCommandBuilder().SetEEMemoryCommand((LoggerEEMemoryLocations)(iAddress), iDataLength, arData), strText, TextLoggerCommandFlags.EERead))
                {
                    // The echo of an EE write arrives as an EER response. If its buffer, as hex,
                    // differs from the data written, the write is treated as failed and an
                    // exception is thrown.
                    if (TextLoggerCommandBuilder.ArrayToHexString((GetTextResponse(TextLoggerCommandFlags.EERead).LastResponseEventArgs as MemReadResponseEventArgs).Buffer) != TextLoggerCommandBuilder.ArrayToHexString(arData))
                    {
                        throw new LoggerEEReadWriteMismatchException((this as ILogger).SiteDesc);
                    }
                    bSucceeded = true;
                }
            }
            else
            {
                // RAM Memory
                if (SendCommand(GetLoggerCommandBuilder().SetRAMMemoryCommand(iAddress, iDataLength, iRAMPage, arData), strText, TextLoggerCommandFlags.RAMRead))
                {
                    // RAM writes are checked the same way against the RAMR echo, with a
                    // RAM-specific exception on mismatch.
                    if (TextLoggerCommandBuilder.ArrayToHexString((GetTextResponse(TextLoggerCommandFlags.RAMRead).LastResponseEventArgs as MemReadResponseEventArgs).Buffer) != TextLoggerCommandBuilder.ArrayToHexString(arData))
                    {
                        throw new LoggerRAMReadWriteMismatchException((this as ILogger).SiteDesc);
                    }
                    bSucceeded = true;
                }
            }
            // False means the send itself did not succeed. A mismatch in the echoed data throws
            // instead of returning false.
            return bSucceeded;
        }

        protected string ReadEEString(LoggerEEMemoryLocations eAddress, int iMaxLength)
        {
            return ReadEEString(eAddress, iMaxLength, true);
        }

        protected string ReadEEString(LoggerEEMemoryLocations eAddress, int iMaxLength, bool bCheckForPrintableChars)
        {
            // Reads exactly iMaxLength bytes from EE, with -1 selecting EE memory in ReadMemory.
            byte[] arData = ReadMemory((uint)eAddress, iMaxLength, -1);
            string strValue = "";
            foreach (byte b in arData)
            {
                // When checking is on, the string stops at the first control character, such as
                // 0x00 or 0x0D. Otherwise every byte is kept. Each byte becomes the char with the
                // same code.
                if (bCheckForPrintableChars && Char.IsControl((char)b))
                {
                    break;
                }
                else
                {
                    strValue += ((char)b).ToString();
                }
            }
            return strValue;
        }

        protected byte ReadEEByte(LoggerEEMemoryLocations eAddress)
        {
            return ReadMemory((uint)eAddress, 1, -1)[0];
        }

        protected UInt16 ReadEEWord(LoggerEEMemoryLocations eAddress)
        {
            // BitConverter uses the host's byte order, so the first byte read is the low byte on a
            // little-endian machine.
            return BitConverter.ToUInt16(ReadMemory((uint)eAddress, 2, -1), 0);
        }

        protected UInt32 ReadEEDWord(LoggerEEMemoryLocations eAddress)
        {
            // Reads four bytes and combines them in host byte order, as ReadEEWord does with two.
            return BitConverter.ToUInt32(ReadMemory((uint)eAddress, 4, -1), 0);
        }

        protected bool WriteEEString(LoggerEEMemoryLocations eAddress, int iMaxLength, string strValue)
        {
            // Text longer than the field is truncated to iMaxLength characters.
            if (strValue.Length > iMaxLength)
            {
                strValue = strValue.Substring(0, iMaxLength);
            }
            // The buffer always has the full field length, and a new byte array starts as all
            // zeros, so any unused tail is written as zeros.
            byte[] arData = new byte[iMaxLength];
            byte[] byValue = StringToArray(strValue);
            // set defaults to 0
            for (int i = 0; i < arData.Length; i++)
            {
                arData[0] = 0;
            }
            Array.Copy(byValue, 0, arData, 0, byValue.Length);
            // If StringToArray gives one byte per character, "ABC" with a length of 5 writes A, B,
            // C, 0, 0.
            return WriteMemory((uint)eAddress, arData.Length, -1, arData);
        }

        protected bool WriteEEByte(LoggerEEMemoryLocations eAddress, byte bValue)
        {
            return WriteMemory((uint)eAddress, 1, -1, new byte[] { bValue });
        }

        protected bool WriteEEWord(LoggerEEMemoryLocations eAddress, UInt16 iValue)
        {
            // GetBytes uses host byte order, matching ReadEEWord.
            return WriteMemory((uint)eAddress, 2, -1, BitConverter.GetBytes(iValue));
        }

        protected bool WriteEEDWord(LoggerEEMemoryLocations eAddress, UInt32 iValue)
        {
            return WriteMemory((uint)eAddress, 4, -1, BitConverter.GetBytes(iValue));
        }
        #endregion
        #endregion
        #region Highlevel Text Logger Commands

        /// <summary>
        /// Returns the logger's RegisteredAverage, or 0 when no results args are cached. A failed
        /// send throws with the localized "srFailedToSend" text.
        /// </summary>
        public virtual int RequestSignalTestResults()
        {
            int iResult = 0;
            if (SendCommand(GetLoggerCommandBuilder().GetQuerySignalTestResultsCommand(), "TX: Signal test results", TextLoggerCommandFlags.SignalTestResults))
            {
                SignalTestResultsResponseEventArgs objResp = m_objResponses[LoggerCommandFlags.SignalTestResult].LastResponseEventArgs as SignalTestResultsResponseEventArgs;
                if (objResp != null)
                {
                    iResult = objResp.RegisteredAverage;
                }
            }
            else
            {
                throw new TextLoggerResponseException((((System.Resources.ResourceManager)ResourceManager).GetString("srFailedToSend")));
            }
            return iResult;
        }

        /// <summary>
        /// The ref values are replaced by what the logger reports. The total time is the initial
        /// delay plus the interval times the sample count, plus one second. For example, 10 s + 5 s
        /// × 6 = 40, so the test takes 41 s. It returns true whenever the send succeeds; if no args
        /// are cached, the ref values are left as passed.
        /// </summary>
        public virtual bool SignalTest(ref TimeSpan tsInitialDelay, ref TimeSpan tsSampleInterval, ref int iMaxSamples, ref TimeSpan tsTotalTimeForTest)
        {
            bool success = false;
            string strCommand = GetLoggerCommandBuilder().GetSignalTestCommand(tsInitialDelay, tsSampleInterval, iMaxSamples);
            if (SendCommand(strCommand, TextLoggerCommandFlags.SignalTest))
            {
                success = true;
                SignalTestResponseEventArgs objResp = m_objResponses[LoggerCommandFlags.SignalTest].LastResponseEventArgs as SignalTestResponseEventArgs;
                if (objResp != null)
                {
                    if (objResp != null)
                    {
                        tsInitialDelay = objResp.InitialDelay;
                        tsSampleInterval = objResp.SampleInterval;
                        iMaxSamples = objResp.MaxSamples;
                        // Convert.ToInt32 rounds half to even before the extra second is added.
                        int iTime = Convert.ToInt32(tsInitialDelay.TotalSeconds + (tsSampleInterval.TotalSeconds * iMaxSamples)) + 1;
                        tsTotalTimeForTest = new TimeSpan(0, 0, iTime);
                    }
                    success = true;
                }
                return success;
            }
            return false;
        }

        public virtual DateTime GetLoggerDateTime()
        {
            // The default DateTime, equal to DateTime.MinValue, is returned when the query fails
            // or no DT reply was recorded.
            DateTime dtLoggerDateTime = new DateTime();
            // Both conditions are needed: the send must succeed and the base must report that a DT
            // response was received.
            if (SendCommand(GetLoggerCommandBuilder().QueryLoggerDateTimeCommand(), TextLoggerCommandFlags.LoggerDateTime) && CommandReceived(LoggerCommandFlags.LoggerDateTime))
            {
                dtLoggerDateTime = (GetTextResponse(TextLoggerCommandFlags.LoggerDateTime).LastResponseEventArgs as LoggerDateTimeResponseEventArgs).LoggerDateTime;
            }
            return dtLoggerDateTime;
        }

        public virtual bool SetLoggerDateTime(DateTime a_dtLoggerDateTime)
        {
            // The logger answers the set command with a DT response, so success depends on that
            // reply arriving.
            return SendCommand(GetLoggerCommandBuilder().SetDateCommand(a_dtLoggerDateTime), "TX: Setting logger date & time", TextLoggerCommandFlags.LoggerDateTime);
        }

        public virtual byte[] ReadEEMemory(LoggerEEMemoryLocations eAddress, int iDataLength)
        {
            return ReadMemory((uint)eAddress, iDataLength, -1);
        }

        public virtual bool WriteEEMemory(LoggerEEMemoryLocations eAddress, int iDataLength, byte[] arData)
        {
            return WriteMemory((uint)eAddress, iDataLength, -1, arData);
        }

        public virtual void GetLoggerInformation(out LoggerInformationResponseEventArgs objLoggerInformationResponseEventArgs)
        {
            if (SendCommand(GetLoggerCommandBuilder().QueryLoggerInformationCommand(), TextLoggerCommandFlags.LoggerInformation))
            {
                // The caller receives the result of Clone() rather than the stored entry object,
                // which later LI replies replace.
                objLoggerInformationResponseEventArgs = GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs.Clone() as LoggerInformationResponseEventArgs;
            }
            else
            {
                objLoggerInformationResponseEventArgs = null;
            }
        }

        public virtual byte[] ReadRAMMemory(UInt32 iAddress, int iDataLength, int iRAMPage)
        {
            return ReadMemory(iAddress, iDataLength, iRAMPage);
        }

        public virtual bool WriteRAMMemory(UInt32 iAddress, int iDataLength, byte[] arData, int iRAMPage)
        {
            return WriteMemory(iAddress, iDataLength, iRAMPage, arData);
        }

        public virtual bool GetCommissioningMode()
        {
            bool bInCommissioningMode = false;
            // Returns false both when the logger reports that it is not in commissioning mode and
            // when the query fails.
            if (SendCommand(GetLoggerCommandBuilder().QueryCommissioningModeCommand(), TextLoggerCommandFlags.CommissioningMode))
            {
                bInCommissioningMode = (GetTextResponse(TextLoggerCommandFlags.CommissioningMode).LastResponseEventArgs as BooleanResponseEventArgs).Value;
            }
            return bInCommissioningMode;
        }

        /// <summary>
        /// On a non-serial link, the command is sent once and true is returned whatever the
        /// outcome. On serial, sends are repeated for up to 20000 ms, swallowing exceptions, until
        /// one succeeds. The result is whether the mode the logger reports matches the mode
        /// requested.
        /// </summary>
        public virtual bool SetCommissioningMode(bool bActive)
        {
            // Starts as the opposite of the request, so the method cannot report success unless a
            // reply actually confirms the mode.
            bool bCurrentMode = !bActive;
            if (!this.IsSerial)
            {
                SendCommand(GetLoggerCommandBuilder().SetCommissioningModeCommand(bActive), "TX: Setting commissioning mode", TextLoggerCommandFlags.CommissioningMode);
                return true;
            }
            else
            {

                TimeoutFlag objTimeoutFlag = new TimeoutFlag(20000);
                while (!objTimeoutFlag.TimeoutReached)
                {
                    try
                    {
                        if (SendCommand(GetLoggerCommandBuilder().SetCommissioningModeCommand(bActive), "TX: Setting commissioning mode", TextLoggerCommandFlags.CommissioningMode))
                        {
                            bCurrentMode = (GetTextResponse(TextLoggerCommandFlags.CommissioningMode).LastResponseEventArgs as BooleanResponseEventArgs).Value;
                            break;
                        }
                    }
                    catch { }
                }
                // Reaching the timeout without a confirmed reply throws rather than returning
                // false.
                if (objTimeoutFlag.TimeoutReached)
                {
                    throw new LoggerNotRespondingException((this as ILogger).SiteDesc);
                }
                return bCurrentMode == bActive;
            }
        }

        virtual public void ResetLogger(out int iNumSecondsRequiredForSoftwareReset)
        {
            // The wait time is read before sending, so a missing override throws before the logger
            // is reset.
            iNumSecondsRequiredForSoftwareReset = GetNumSecondsRequiredForSoftwareReset();
            // Waits on the zero value of TextLoggerCommandFlags, with the send result ignored.
            SendCommand(GetLoggerCommandBuilder().ResetCommand(), "TX: Resetting logger", default(TextLoggerCommandFlags));
            if (this.CommsType == CommsType.Serial)
            {
                // Discards anything left in the serial buffers after the reset command.
                SerialPort.FlushPort();
            }
            // Moves the last activity time back by HardwareInactivityTimeout, so the time since
            // last activity already equals that timeout.
            m_dtLastCommsActivity = DateTime.Now - HardwareInactivityTimeout;
        }
        #endregion
    }
}
