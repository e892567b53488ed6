/*
 * Drives a XiLog data logger over a line-based text protocol. Each public getter or setter builds
 * a command string with the shared command builder and sends it with a flag naming the expected
 * reply. Getters then read the last parsed reply that the base logger stored under that flag.
 * Event accessors attach caller handlers to those same per-flag response objects, so a subscriber
 * also sees replies to commands sent by the synchronous getters. Connect is the expected first
 * step: it reads the hardware build options and caches the software version, and many later calls
 * branch on that version. Members that read the logger information reply throw on a serial link
 * until that reply exists.
 */
using System;
using System.Collections;
using System.Reflection;
using DalleRex.CommonLib;
using System.Windows.Forms;
using System.Globalization;
using Valmebex.Utilities;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Args;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.SerialComms;

namespace Valmebex.Logger.XiLog.HW
{
	/// <summary>
	/// XiLog logger built on XiLogBaseLogger. It keeps the detected logger type and the cached
	/// software version as instance state, and the channel counts, memory addressing and command
	/// choices later branch on these.
	/// </summary>
	public class XiLogLogger : XiLogBaseLogger, ILogger, ITextLogger
	{    
        /// <summary>
        /// One resource set, "Valmebex.Logger.XiLog.HW.Language" from this assembly, shared by all
        /// instances. GetResourceString reads from it, while the connection and error messages
        /// elsewhere in the class go through XiLogRes instead.
        /// </summary>
        private static ResourceManagerEx resMan = new ResourceManagerEx("Valmebex.Logger.XiLog.HW.Language", Assembly.GetExecutingAssembly());

        #region Static Methods
        /// <summary>
        /// Looks up the localized string for the key in resMan and casts the result to string.
        /// SignalTest uses it for its minimum-delay message.
        /// </summary>
        public static string GetResourceString(string sr)
        {
            return (string)resMan.GetString(sr);
        }
        #endregion

        #region Response Event Declaration
        /// <summary>
        /// Handler signatures for replies that use shared argument types. Each one matches the args
        /// type registered for its flag in LoggerResponses: HostNumber, AlarmStandy and AlarmNumber
        /// use StringResponseEventArgs, and Standby and EventWindow use StartEndDaysArgs.
        /// </summary>
        public delegate void HN1Resp(object sender, StringResponseEventArgs e);
        public delegate void StandbyResp(object sender, StartEndDaysArgs e);
        public delegate void EventWindowResp(object sender, StartEndDaysArgs e);
        public delegate void AlarmStandyDurResp(object sender, StringResponseEventArgs e);
        public delegate void AlarmNumberResp(object sender, StringResponseEventArgs e);
        /// <summary>
        /// DailyEventTrigger replies arrive under the "ET" keyword with DailyEventArgs, and
        /// WindowedEventTrigger replies arrive under "DET" with WindowedEventArgs (see
        /// LoggerResponses).
        /// </summary>
        public delegate void DETResp(object sender, DailyEventArgs e);
        public delegate void WETResp(object sender, WindowedEventArgs e);
        public delegate void BlankResp(object sender, EventArgs e);

        /// <summary>
        /// Command/reply flags specific to this logger, starting at bit 16 (0x10000). The code
        /// casts them to TextLoggerCommandFlags and XiLogBaseCommandFlags, so they share one key
        /// space with those flags when responses are looked up. Each member is a single bit.
        /// </summary>
        [Flags]
        public enum XiLogLoggerCmdFlags : ulong
        {
            /// <summary>
            /// This is the flag that ReadAllValues waits on, and GetSignalStrength reads its result
            /// through it.
            /// </summary>
            LoggerCurrentValues			= 0x00000000000010000L,// All values at once
            MainBatteryCounts			= 0x00000000000020000L,
            AuxBatteryCounts			= 0x00000000000040000L,
            FlowTotal					= 0x00000000000080000L,
            Alarm						= 0x00000000000100000L,
            BatteryFailVolts			= 0x00000000000200000L,
            MessageTransmitTime			= 0x00000000000800000L,
            AnalogueValue				= 0x00000000001000000L,
            AutoCalibration				= 0x00000000002000000L,
            AnalogueChannelConfig		= 0x00000000004000000L,
            DigitalChannelConfig		= 0x00000000008000000L,
            AutoZero					= 0x00000000010000000L,
            HostNumber					= 0x00000000020000000L,
            Standby						= 0x00000000040000000L,
            EventWindow					= 0x00000000080000000L,
            AlarmStandy					= 0x00000000100000000L,
            AlarmNumber					= 0x00000000200000000L,
            DailyEventTrigger			= 0x00000000400000000L,
            WindowedEventTrigger		= 0x00000000800000000L,
            GDP							= 0x00000001000000000L,
            RDRF						= 0x00000002000000000L,
            RDRP						= 0x00000004000000000L,
            Blank						= 0x00000008000000000L,
            TC                          = 0x00000010000000000L,
            FlashFiringTable            = 0x00000020000000000L
        };
        #endregion Response Event Declaration

        #region Response Event
        /// <summary>
        /// Delegate.Combine returns a new delegate rather than changing the existing one, so the
        /// result must be written back to the response object. When no handler is attached yet,
        /// combining with null yields v itself.
        /// </summary>
        private void AddResponse(XiLogLoggerCmdFlags flag, Delegate v)
        {
            Delegate handler = GetTextResponse(flag).OnLoggerResponseReceivedHandler;
            handler = Delegate.Combine(handler, v);
            GetTextResponse(flag).OnLoggerResponseReceivedHandler = handler;
        }

        /// <summary>
        /// Delegate.Remove takes out the last occurrence of v and leaves the list unchanged if v is
        /// absent. Removing the only handler leaves the response object's handler null.
        /// </summary>
        private void RemoveResponse(XiLogLoggerCmdFlags flag, Delegate v)
        {
            Delegate handler = GetTextResponse(flag).OnLoggerResponseReceivedHandler;
            handler = Delegate.Remove(handler, v);
            GetTextResponse(flag).OnLoggerResponseReceivedHandler = handler;
        }

        /// <summary>
        /// The events have no backing fields. Each accessor stores the handler on the response
        /// object for one flag, so the subscription lives as long as that response object does.
        /// </summary>
        public event AnalogueChannelArgsReceivedHandler		CCAResponseReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.AnalogueChannelConfig, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.AnalogueChannelConfig, value); }
        }

        public event DigitalChannelReceivedHandler CCDResponseReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.DigitalChannelConfig, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.DigitalChannelConfig, value); }
        }
        
        /// <summary>
        /// ABC, MBC and auto-calibration replies share one handler type but use different flags. A
        /// subscriber to one of them does not receive the others.
        /// </summary>
        public event AnalogueCountsResponseReceivedEventHandler ABCResponseReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.AuxBatteryCounts, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.AuxBatteryCounts, value); }
        }
        
        public event AlarmResponseReceivedHandler AlarmResponseReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.Alarm, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.Alarm, value); }
        }
        
        public event BatteryFailVoltsResponseReceivedHandler BFVResponseReceived /* BFV */
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.BatteryFailVolts, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.BatteryFailVolts, value); }
        }
        
        public event FlowTotalResponseReceivedHandler FlowTotalResponseReceived /* FT */
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.FlowTotal, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.FlowTotal, value); }
        }
        
        public event LoggerCurrentValuesResponseReceivedHandler LoggerCurrentValuesResponseReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.LoggerCurrentValues, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.LoggerCurrentValues, value); }
        }
        
        public event AnalogueCountsResponseReceivedEventHandler MBCResponseReceived /* MBC */
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.MainBatteryCounts, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.MainBatteryCounts, value); }
        }
        
        /// <summary>
        /// Message transmit time replies are parsed into MessageReceiveTimeResponseEventArgs (see
        /// LoggerResponses), which is why the handler type carries the receive-time name.
        /// </summary>
        public event MessageReceiveTimeResponseReceivedHandler MessageTransmitTimeResponseReceived  /* MRT */
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.MessageTransmitTime, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.MessageTransmitTime, value); }
        }
        
        public event AnalogueCountsResponseReceivedEventHandler AutoCalResponseReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.AutoCalibration, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.AutoCalibration, value); }
        }
        
        public event HN1Resp HN1RespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.HostNumber, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.HostNumber, value); }
        }
        
        public event StandbyResp StandbyRespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.Standby, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.Standby, value); }
        }
        
        public event EventWindowResp EventWindowRespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.EventWindow, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.EventWindow, value); }
        }
        
        public event AlarmStandyDurResp AlarmStandyDurRespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.AlarmStandy, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.AlarmStandy, value); }
        }
        
        public event AlarmNumberResp AlarmNumberRespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.AlarmNumber, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.AlarmNumber, value); }
        }
        
        public event DETResp DailyEventTriggerRespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.DailyEventTrigger, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.DailyEventTrigger, value); }
        }
        
        public event WETResp WindowedEventTriggerRespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.WindowedEventTrigger, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.WindowedEventTrigger, value); }
        }
        
        public event BlankResp BlankRespReceived
        {
            add		{ AddResponse(XiLogLoggerCmdFlags.Blank, value); }
            remove	{ RemoveResponse(XiLogLoggerCmdFlags.Blank, value); }
        }

        /// <summary>
        /// Subscribes to replies under the FlashFiringTable flag, which LoggerResponses maps to the
        /// "FFT" keyword.
        /// </summary>
        public event DigitalChannelReceivedHandler FlashFireEventArgs
        {
            add { AddResponse(XiLogLoggerCmdFlags.FlashFiringTable, value); }
            remove { RemoveResponse(XiLogLoggerCmdFlags.FlashFiringTable, value); }
        }

        #endregion Response Event

        #region Protected member Declaration
        /// <summary>
        /// Starts as Unknown. Connect(IWin32Window, int) overwrites its PackedValues from the
        /// HardwareBuildOptions EE word. Connect(object) replaces it with a type built from the
        /// logger description, and GetLoggerInformation updates its Name. Channel counts and the
        /// transducer and A/D properties read from it.
        /// </summary>
        protected LoggerType m_LoggerType = new LoggerType(LoggerType.LoggerTypeEnum.Unknown);
        
        /// <summary>
        /// Starts at 0.0, which IsSoftwareVersionUnknown reports as unknown. Only
        /// GetSoftwareVersion changes it. Until then 0.0 &lt;= 3.1 holds, so the version checks
        /// treat the logger as 3.1 or earlier unless it is a water quality logger.
        /// </summary>
        SWVersionProperties m_SWVersion = new SWVersionProperties(0.0);

        #endregion Protected member Declaration
       
        #region Constructors, destructor and disposer
        /// <summary>
        /// The base class is set up for the comms type first, because Init reads CommsType and
        /// SerialPort.
        /// </summary>
        public XiLogLogger(CommsType eCommsType) : base(eCommsType)
        {
            Init();
        }
        
        /// <summary>
        /// The port is assigned after Init has configured the serial link. On non-serial comms the
        /// assignment does nothing.
        /// </summary>
        public XiLogLogger(CommsType eCommsType, int port) : this(eCommsType)
        {
            Port = port;
        }

        /// <summary>
        /// Binds a command builder to this logger and stores it where LoggerCmd reads it. For
        /// serial comms it then configures the port: timeouts and delays from XiLogSettings, a
        /// 25-second hardware inactivity timeout, and 19200 baud, 8 data bits, no parity, 1 stop
        /// bit, no flow control. Other comms types get only the builder and the threading flag.
        /// </summary>
        void Init()
        {
            m_objLoggerCommandBuilder = new XiLogLoggerCommandBuilder(this);

            switch (CommsType)
            {
                case CommsType.SERIAL:
                    XiLogSettings settings = new XiLogSettings();
                    HardwareInactivityTimeout = TimeSpan.FromSeconds(25);
                    SerialPort.TimeoutPeriod    = settings.Timeout;
                    SerialPort.SendDelay        = settings.SendDelay;   
                    SerialPort.ReceiveDelay     = settings.ReceiveDelay;   
                    // Reading stops at a carriage return, so each read returns one reply line of
                    // the protocol.
                    SerialPort.TerminationChars = "\r";
                    SerialPort.ReadUntilTermination = true;            
                    SerialPort.SetUpConnection(BaudRate.BAUDRATE_19200, Parity.NONE, 8, StopBits.STOPBITS_1, FlowControl.None);
                    break;
            }

            // Response events are dispatched on separate threads by default. Connect(IWin32Window,
            // int) switches this off for its own reads and restores it afterwards.
            UseMultiThreadingForResponseEvents = true;
        }

        public override string SMSListenerDescription
        {
            get { return "XiLog"; }
        }

        /// <summary>
        /// On serial comms this is the serial port number; otherwise it is always 0 and setting it
        /// has no effect. The setter casts to byte, so only the low 8 bits survive: in an unchecked
        /// context 260 becomes 4.
        /// </summary>
        public int Port 
        {
            get 
            { 
                if (IsSerial)
                    return (int)SerialPort.Settings.Port; 
                else
                    return 0;
            }
            set 
            { 
                if (IsSerial)
                    SerialPort.Settings.Port = (byte)value; 
            }
        }

        /// <summary>
        /// Returns the builder Init stored, cast with as, so it is null if a builder of another
        /// type was assigned. All command strings in this class come from this one instance, so
        /// board choices made on it persist between calls.
        /// </summary>
        private XiLogLoggerCommandBuilder LoggerCmd
        {
            get { return m_objLoggerCommandBuilder as XiLogLoggerCommandBuilder; }
        }

        #endregion Constructors, destructor and disposer

        #region ILogger Members
       
        /// <summary>
        /// Taken from the last logger information reply. If no such reply exists, this throws on
        /// serial comms and returns an empty string on any other comms type.
        /// </summary>
        string ILogger.LoggerDescription
        {
            get		
            {
                string lg = "";

                if (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
                    lg = ((LoggerInformationResponseEventArgs)GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs).LoggerDescription;
                else if (CommsType == CommsType.SERIAL)
                    throw new LoggerDataNotYetRetrievedException();
                return lg;
            }
        }

        string ILogger.LoggerFamilyName
        {
            get { return "XiLog"; }
        }

        /// <summary>
        /// Builds a new table on every call. Each entry maps a reply keyword (the "!" response
        /// prefix plus a name, e.g. "!FT") to its flag, a display name and the event args type used
        /// to parse that reply. Adding a command means adding a flag, an entry here and, where
        /// needed, an event.
        /// </summary>
        LoggerResponse[] ILogger.LoggerResponses
        {
            get 
            {
                string prefix = ((ITextLogger)this).LoggerResponsePrefix;
				return new LoggerResponse[]
				{
					new TextLoggerResponse(prefix + "ALARM", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.Alarm, "Alarm",  typeof(AlarmResponseEventArgs)),
					new TextLoggerResponse(prefix + "FT", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.FlowTotal, "Flow Total",  typeof(FlowTotalResponseEventArgs)),
					new TextLoggerResponse(prefix + "BFV", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.BatteryFailVolts, "Battery Fail Volts",  typeof(BatteryFailVoltsResponseEventArgs) ),
					new TextLoggerResponse(prefix + "ABC", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.AuxBatteryCounts, "Aux Battery Counts",  typeof(AnalogueCountsResponseEventArgs)  ),
					new TextLoggerResponse(prefix + "MBC", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.MainBatteryCounts, "Main Battery Counts",  typeof(AnalogueCountsResponseEventArgs)),
					new TextLoggerResponse(prefix + "RDA", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.LoggerCurrentValues, "Logger Current Values",  typeof(LoggerCurrentValuesArgs)),
					new TextLoggerResponse(prefix + "MTT", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.MessageTransmitTime, "Message Transmit Time",  typeof(MessageReceiveTimeResponseEventArgs)),
					new TextLoggerResponse(prefix + "AVAL", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.AnalogueValue, "Analogue Value",  typeof(AnalogueCountsResponseEventArgs)),
					new TextLoggerResponse(prefix + "ACAL", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.AutoCalibration, "Auto Calibration",  typeof(AnalogueCountsResponseEventArgs) ),
					new TextLoggerResponse(prefix + "CCA", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.AnalogueChannelConfig, "Analogue Channel Config",  typeof(AnalogueChannelArgs) ),
					new TextLoggerResponse(prefix + "CCD", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.DigitalChannelConfig, "Digital Channel Config",  typeof(DigitalChannelArgs)),
					new TextLoggerResponse(prefix + "ACCNF", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.AutoZero, "Auto Zero",  typeof(AnalogueCountsResponseEventArgs) ),
					new TextLoggerResponse(prefix + "HN", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.HostNumber, "Host Number",  typeof(StringResponseEventArgs) ),
					new TextLoggerResponse(prefix + "SS", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.Standby, "Standby",  typeof(StartEndDaysArgs) ),
					new TextLoggerResponse(prefix + "DES", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.EventWindow, "EventWindow",  typeof(StartEndDaysArgs) ),
					new TextLoggerResponse(prefix + "SDAA", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.AlarmStandy, "Alarm Standby",  typeof(StringResponseEventArgs)),
					new TextLoggerResponse(prefix + "AN", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.AlarmNumber, "Alarm Phone Number",  typeof(StringResponseEventArgs) ),
					new TextLoggerResponse(prefix + "ET", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.DailyEventTrigger, "Event Window",  typeof(DailyEventArgs) ),
					new TextLoggerResponse(prefix + "DET", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.WindowedEventTrigger, "Windowed Event Window",  typeof(WindowedEventArgs) ),
					new TextLoggerResponse(prefix + "GDP", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.GDP, "GDP",  typeof(StringResponseEventArgs) ),
					new TextLoggerResponse(prefix + "RDRF", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.RDRF, "RDRF",  typeof(StringResponseEventArgs) ),
					new TextLoggerResponse(prefix + "RDRP", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.RDRP, "RDRP",  typeof(StringResponseEventArgs) ),
					new TextLoggerResponse(prefix + "BLANK", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.Blank, "Blank",  typeof(BlankEventArgs)),
                    new TextLoggerResponse(prefix + "FFT", (TextLoggerCommandFlags)XiLogLoggerCmdFlags.FlashFiringTable, "Flash Firing Table",  typeof(FlashFiringEventArgs))
                };
            }
        }

        /// <summary>
        /// Returns an empty string until a site description reply has been stored; after that it
        /// returns that reply's value.
        /// </summary>
        string ILogger.SiteDesc
        {
            get
            {
                if (GetXiLogBaseResponse(XiLogBaseCommandFlags.SiteDescription).LastResponseEventArgs == null)
                    return "";
                else
                    return ((StringResponseEventArgs)GetXiLogBaseResponse(XiLogBaseCommandFlags.SiteDescription).LastResponseEventArgs).Value;
            }
        }

        /// <summary>
        /// Returns a new builder on each call, separate from the instance Init stored for
        /// LoggerCmd. Board settings made on one do not affect the other.
        /// </summary>
        LoggerCommandBuilder ILogger.CreateCommandBuilder()
        {
            return new XiLogLoggerCommandBuilder(this);
        }        

        /// <summary>
        /// Wakes the logger by sending a bare carriage return and then "##\r", then reads after 100
        /// ms. Any bytes received count as awake, and the port is flushed so the wake reply is not
        /// taken as the reply to the next command. The loop condition runs at most three tries
        /// (attempts goes 3, 2, 1). A timeout exception is caught outside the loop, so it ends
        /// every remaining try and returns false.
        /// </summary>
        protected override bool SendLoggerWakeUpEx()
        {      
            bool res = false;
            byte[] b = null;
            int attempts = 3;
            try
            { 
                // Clears stale input first, so that bytes left over from earlier traffic are not
                // mistaken for a wake reply.
                SerialPort.FlushPort();                
                while (attempts-- > 0 && !res)        
                {
                    System.Threading.Thread.Sleep(10);
                    SerialPort.SendString("\r");
                    SerialPort.SendString("##\r");
                    System.Threading.Thread.Sleep(100);
                    res = false;
                    b = SerialPort.Read((char[])null);
                    if (b != null && b.Length > 0)
                    {
                        res = true;
                        SerialPort.FlushPort();
                    }
                }
            }
            catch (SCTimeoutException)
            {
                res = false;
            }
            return res;
        }
        #endregion

        #region ITextLogger Members

        /// <summary>
        /// Commands are sent with a "#" prefix, replies start with "!", and error replies start
        /// with "ERR:".
        /// </summary>
        string ITextLogger.LoggerTransmitPrefix
        {
            get { return "#";}
        }

        string ITextLogger.LoggerResponsePrefix
        {
            get { return "!";}
        }

        string ITextLogger.LoggerResponseErrorPrefix
        {
            get { return "ERR:";} 
        }
        /// <summary>
        /// Casts the generic EE location to XiLogEEMemoryLocations and returns its enum name. A
        /// value with no named member comes back as its number in text, as Enum.ToString does.
        /// </summary>
        string ITextLogger.GetEEDesc(LoggerEEMemoryLocations eEEMemoryLocation)
        {
            XiLogEEMemoryLocations loc = (XiLogEEMemoryLocations)eEEMemoryLocation;
            return loc.ToString();
        }
        #endregion

        #region Connect, Send and Response Methods

        //test conn
        public bool Connect()
        {
            // Same as Connect(object) with no owner window for the retry dialogs.
            return Connect(null);
        }

        //test conn
        public bool Connect(object owner)
        {
            // Tries the port-level Connect up to three times. After a failed first or second try
            // it asks whether to retry, and answering No stops. After a failed third try it shows
            // a retries-exceeded error. CheckAwake is set true for the attempts and reset only on
            // success. A SerialCommsException propagates at once. Any other exception stops the
            // loop and is rethrown after it, so in that case the cursor reset is skipped.
            Exception ex = null;
            bool bResult = false;
            string caption = XiLogRes.GetResourceString("srXiLogLogger");
            string msg = XiLogRes.GetResourceString("srFailedToConnect");
            msg += "\r\n"+XiLogRes.GetResourceString("srDoYouWantTryAgain");
            CheckAwake = true;

            for (int i = 0 ; i < 3 ; i++)
            {
                try
                {
                    bool bOK = Connect(owner as IWin32Window, Port);
                    ex = null;

                    if (bOK)
                    {
                        // On success the logger type is replaced by one built from the description
                        // in the logger information reply. That property throws on serial if the
                        // reply is missing.
                        m_LoggerType = new LoggerType(((ILogger)this).LoggerDescription);
                        CheckAwake = false;
                        bResult = true;
                        break;
                    }
                    ex = null;
                    if (i < 2)
                    {
                        if (ModelessMessageBox.Show(msg, caption,
                            MessageBoxButtons.YesNo, 
                            MessageBoxIcon.Question, 
                            MessageBoxDefaultButton.Button1) == DialogResult.No)
                            break;
                        
                        // Lets pending window messages be processed after the modeless box
                        // returns, before the next connection try.
                        Application.DoEvents();
                    }
                    else
                    {
                        msg = XiLogRes.GetResourceString("srConnectionRetriesExceeded");
                        ModelessMessageBox.Show(msg,  
                            caption,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
                        Application.DoEvents(); 
                        break;
                    }
                }
                catch(SerialCommsException ex1)
                {                  
                    throw ex1;
                }
                catch(Exception ex2)
                {                   
                    ex = ex2;
                    break;
                }
            }
            if (ex != null)
                throw ex;

            Cursor.Current = Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Checks that the port is open.  If not glue a connect routine in for it.
        /// </summary>
        public override bool Connect(IWin32Window owner, int iPortNo)
        {
            if (!IsSerial) 
                return true;
            
            bool res = false;
            /* Ensure HW does not interfere with Serial */
            if (IsSerial && SerialPort.IsConnected)
                SerialPort.Disconnect();

            lock(this)
            {
                res = base.Connect(owner, iPortNo);
                m_bSupressEvents = true;
                
                bool restore = UseMultiThreadingForResponseEvents;
                UseMultiThreadingForResponseEvents = false;
                try
                {
                    if (res)                    
                    {
                        // Reads the HardwareBuildOptions word with board Ignore into the logger
                        // type's packed values. This is the data behind HasInternalTransducer and
                        // Is8BitA2DOnly.
                        m_LoggerType.PackedValues = ReadEEWord(BoardProperties.BoardType.Ignore, XiLogEEMemoryLocations.HardwareBuildOptions);                        
                        // Caches the software version that later version checks read. On serial it
                        // throws if base.Connect left no logger information reply, and the catch
                        // then turns the connect into a failure.
                        GetSoftwareVersion();
                    }
                }
                catch
                { 
                    res = false;                
                }
                finally
                {
                    UseMultiThreadingForResponseEvents = restore;
                    m_bSupressEvents = false;
                }
            }            
            return res;
        }

        /// <summary>
        /// Lowercases the text and removes every 'x', wherever it occurs, so "0x1A2F" becomes
        /// "01a2f".
        /// </summary>
        private static string RemoveHex(string number)
        {
            number = number.ToLower(); 
            if( number.IndexOf('x') != -1 )
                number = number.Replace("x", "");
            return number;
        }

        /// <summary>
        /// Parses the cleaned text as hexadecimal, so "0x1A2F" gives 6703. Non-hex text throws
        /// FormatException, and more than eight significant hex digits throws OverflowException.
        /// </summary>
        private static uint HextoUInt(string hex1)
        {
            return uint.Parse(RemoveHex(hex1), NumberStyles.AllowHexSpecifier ); 
        }

        /// <summary>
        /// Formats as uppercase hex with no prefix or padding, so 6703 gives "1A2F".
        /// </summary>
        private static string UInttoHex(uint longval)
        {
            return longval.ToString("X"); 
        }

        /// <summary>
        /// Expects day/month/year separated by '/', with the year given as an offset added to 2000,
        /// so a year part of 15 gives 2015. Fewer than three parts throw IndexOutOfRangeException,
        /// and non-numeric parts or an invalid day or month also throw.
        /// </summary>
        private DateTime GetDate(string date)
        {
            string[] strArray = date.Split('/');

            DateTime dt = new DateTime(int.Parse(strArray[2])+2000,
                int.Parse(strArray[1]), int.Parse(strArray[0]));

            return dt;
        }
        
        /// <summary>
        /// This should be the first method that is called when using the LoggerInterface.
        /// </summary>
        public void CheckConnected()
        {
            if (IsSerial && SerialPort != null && !SerialPort.IsConnected)
                throw new Exception( XiLogRes.GetResourceString("srNotConnected"));
        }

        /// <summary>
        /// Sends with the flag's name as the text argument, then applies the serial/non-serial
        /// result rules in ProcessSendResult.
        /// </summary>
        public override bool SendCommand(string cmd, TextLoggerCommandFlags flag)
        {
            var res = base.SendCommand(cmd, flag.ToString(), flag, true);
            return ProcessSendResult(res, cmd);
        }

        /// <summary>
        /// Overload for this logger's own flags, used by most getters and setters below. Its result
        /// goes through the same rules.
        /// </summary>
        private bool SendCommand(string cmd, XiLogLoggerCmdFlags flag)
        {
            var res = base.SendCommand(cmd, flag);
            return ProcessSendResult(res, cmd);
        }

        /// <summary>
        /// On serial a failed send throws with the command text appended to the message, so serial
        /// callers only ever see true or an exception. On any other comms type the result is forced
        /// to false. Getters then skip reading a reply and return their defaults, for example
        /// GetFlowTotal returns -1.
        /// </summary>
        private bool ProcessSendResult(bool result, string cmd)
        {
            if (IsSerial)
            {
                if (result == false)
                    throw new Exception(XiLogRes.GetResourceString("srFailedToSend") + cmd);
            }
            else
                result = false;
            return result;
        }

        /// <summary>
        /// Returns the last parsed args stored for the flag, or null if there is no response object
        /// or no reply has been stored yet.
        /// </summary>
        private object GetResponse(XiLogLoggerCmdFlags flag)
        {
            TextLoggerResponse resp = GetXiLogBaseResponse(flag);

            if (resp != null)
                return ((TextLoggerResponse)resp).LastResponseEventArgs;
            return null;
        }

        /// <summary>
        /// Joins all reply parameters with commas, so parameters "1" and "abc" give "1,abc".
        /// Returns an empty string when no reply is stored or the args are not
        /// TextLoggerResponseEventArgs.
        /// </summary>
        private string GetStringResponse(XiLogLoggerCmdFlags flag)
        {
            string res = "";
            object obj = GetResponse(flag);
            if (obj != null)
            {
                var resp = obj as TextLoggerResponseEventArgs;
                if (resp != null)
                {
                    foreach (var item in resp.Parameters)
                    {
                        if (res.Length > 0)
                            res += ",";
                        res += item;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the raw parameter array of the last reply without joining it, or null when no
        /// suitable reply is stored. Callers index into it and check the length first.
        /// </summary>
        private string[] GetStringResponses(XiLogLoggerCmdFlags flag)
        {
            string[] res = null;
            object obj = GetResponse(flag);
            if (obj != null)
            {
                var resp = obj as TextLoggerResponseEventArgs;
                if (resp != null)
                    res = resp.Parameters;
            }
            return res;
        }

        /// <summary>
        /// Exposes the base wait for a reply under this logger's own flag type.
        /// </summary>
        public bool WaitForCommand(XiLogLoggerCmdFlags eCommandFlag)
        {
            return base.WaitForCommand(eCommandFlag);
        }

        /// <summary>
        /// Looks the flag up in m_objResponses. The as-cast gives null if the stored entry is not a
        /// TextLoggerResponse.
        /// </summary>
        protected TextLoggerResponse GetXiLogResponse(XiLogLoggerCmdFlags eFlag)
        {
            return m_objResponses[eFlag] as TextLoggerResponse;
        }
        #endregion
     
        #region Battery Stuff
        /// <summary>
        /// Both outputs start as NaN and stay NaN when the send returns false, which happens on
        /// non-serial comms; on serial a failed send throws. On success the voltages come from the
        /// stored BFV reply.
        /// </summary>
        public bool GetBatteryFailVolts(out double dMainBatteryFailVolts, out double dAuxBatteryFailVolts)
        {
            dMainBatteryFailVolts = Double.NaN;
            dAuxBatteryFailVolts = Double.NaN;
            bool bSuccessful = false;

            string cmd = LoggerCmd.QueryBatteryFailVoltsCommand();
            if (SendCommand(cmd, XiLogLoggerCmdFlags.BatteryFailVolts))
            {
                BatteryFailVoltsResponseEventArgs response = (BatteryFailVoltsResponseEventArgs)GetXiLogResponse(XiLogLoggerCmdFlags.BatteryFailVolts).LastResponseEventArgs as BatteryFailVoltsResponseEventArgs;
                dMainBatteryFailVolts = response.MainBatteryFailVoltage;
                dAuxBatteryFailVolts = response.AuxBatteryFailVoltage;
                bSuccessful = true;
            }
            return bSuccessful;
        }

        /// <summary>
        /// The send result is ignored. On serial a failed send still throws from ProcessSendResult.
        /// </summary>
        public void SetBatteryFailVolts(double dMainBatteryFailVolts, double dAuxBatteryFailVolts)
        {
            string cmd = LoggerCmd.SetBatteryFailVoltsCommand(dMainBatteryFailVolts, dAuxBatteryFailVolts);
            SendCommand(cmd, XiLogLoggerCmdFlags.BatteryFailVolts);
        }

        /// <summary>
        /// Returns -1 when the send returns false; otherwise it returns the count from the ABC
        /// reply.
        /// </summary>
        public int GetAuxBatteryCounts()
        {
            int iBatteryCounts = -1;
            string cmd = LoggerCmd.QueryAuxBatteryCountsCommand();
            if (SendCommand(cmd, XiLogLoggerCmdFlags.AuxBatteryCounts))
            {
                iBatteryCounts = ((AnalogueCountsResponseEventArgs)GetXiLogResponse(XiLogLoggerCmdFlags.AuxBatteryCounts).LastResponseEventArgs as AnalogueCountsResponseEventArgs).Value;
            }
            return iBatteryCounts;
        }

        public int GetMainBatteryCounts()
        {
            int iBatteryCounts = -1;
            string cmd = LoggerCmd.QueryMainBatteryCountsCommand();
            if (SendCommand(cmd, XiLogLoggerCmdFlags.MainBatteryCounts))
            {
                iBatteryCounts = ((AnalogueCountsResponseEventArgs)GetXiLogResponse(XiLogLoggerCmdFlags.MainBatteryCounts).LastResponseEventArgs as AnalogueCountsResponseEventArgs).Value;
            }
            return iBatteryCounts;
        }
        #endregion Battery stuff

        #region EE Read / Writes

        /// <summary>
        /// Same as the overload below, with the printable-character check turned on.
        /// </summary>
        public string ReadEEString(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, int iMaxLength)
        {
            return ReadEEString(eDestinationBoard, eAddress, iMaxLength, true);
        }

        /// <summary>
        /// Sets the target board on the shared builder, then reads through the base class. The
        /// board choice stays on the builder after the call, as it does for every EE wrapper below.
        /// </summary>
        public string ReadEEString(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, int iMaxLength, bool bCheckForPrintableChars)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.ReadEEString(eAddress, iMaxLength, bCheckForPrintableChars);
        }

        public byte ReadEEByte(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.ReadEEByte(eAddress);
        }

        public UInt16 ReadEEWord(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.ReadEEWord(eAddress);        
        }

        public UInt32 ReadEEDWord(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.ReadEEDWord(eAddress);        
        }

        public bool WriteEEString(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, int iMaxLength, string strValue)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.WriteEEString(eAddress, iMaxLength, strValue);
        }

        public bool WriteEEByte(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, byte bValue)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.WriteEEByte(eAddress, bValue);
        }

        public bool WriteEEWord(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, UInt16 iValue)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.WriteEEWord(eAddress, iValue);
        }

        public bool WriteEEDWord(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, UInt32 iValue)
        {
            LoggerCmd.DestinationBoard = eDestinationBoard;
            return base.WriteEEDWord(eAddress, iValue);
        }
        #endregion

        #region Memory Read and Write

        /// <summary>
        /// For software 3.1 or earlier the board is forced to Ignore. Otherwise the builder keeps
        /// whatever board an earlier call set.
        /// </summary>
        protected override bool WriteMemory(uint iAddress, int iDataLength, int iRAMPage, byte[] arData)
        {
            if (IsSoftwareVersion3Pt1OrEarlier)
                LoggerCmd.DestinationBoard = BoardProperties.BoardType.Ignore;
            return base.WriteMemory(iAddress, iDataLength, iRAMPage, arData);
        }

        protected override byte[] ReadMemory(uint iAddress, int iDataLength, int iRAMPage)
        {
            return base.ReadMemory(iAddress, iDataLength, iRAMPage);
        }

        /// <summary>
        /// Chooses the board (Ignore for 3.1 or earlier), builds a RAM read for the address, length
        /// and page, and sends it through the base SendCommand, so a failed send returns null
        /// instead of throwing. Returns the buffer from the memory-read reply, or null.
        /// </summary>
        protected byte[] ReadMemory(BoardProperties.BoardType board, uint iAddress, int iDataLength, int iRAMPage)
        {
            if (IsSoftwareVersion3Pt1OrEarlier)
                LoggerCmd.DestinationBoard = BoardProperties.BoardType.Ignore;
            else
                LoggerCmd.DestinationBoard = board;

            byte[] arMemoryBuffer = null;
            string cmd = ((XiLogLoggerCommandBuilder)LoggerCmd).QueryRAMMemoryCommand(iAddress, iDataLength, iRAMPage);

            if (base.SendCommand(cmd, TextLoggerCommandFlags.MemoryRead))
            {
                MemReadResponseEventArgs response = (MemReadResponseEventArgs)GetTextResponse(TextLoggerCommandFlags.MemoryRead).LastResponseEventArgs as MemReadResponseEventArgs;
                if (response != null)
                    arMemoryBuffer = response.Buffer;
            }
            return arMemoryBuffer;
        }
        #endregion

        #region Command Handler

        /// <summary>
        /// Returns -1 when the send returns false; otherwise it returns the value from the FT reply
        /// for that board.
        /// </summary>
        public int GetFlowTotal(BoardProperties.BoardType eDestinationBoard)
        {
            int iFlowTotal = -1;
            string command = LoggerCmd.QueryFlowTotalCommand(eDestinationBoard);
            if (SendCommand(command, XiLogLoggerCmdFlags.FlowTotal))
            {
                iFlowTotal = ((FlowTotalResponseEventArgs)GetXiLogResponse(XiLogLoggerCmdFlags.FlowTotal).LastResponseEventArgs as FlowTotalResponseEventArgs).FlowTotal;
            }
            return iFlowTotal;
        }

        public bool SetFlowTotal(BoardProperties.BoardType eDestinationBoard, int iValue)
        {
            string command = LoggerCmd.SetFlowTotalCommand(eDestinationBoard, iValue);
            return SendCommand(command, XiLogLoggerCmdFlags.FlowTotal);
        }

        /// <summary>
        /// Reads from board Ignore.
        /// </summary>
        public LoggerCurrentValuesArgs ReadAllValues()
        {
            return ReadAllValues(BoardProperties.BoardType.Ignore);
        }

        /// <summary>
        /// Returns a clone of the stored reply instead of the stored object itself. On non-serial
        /// comms the send reports false, and an empty LoggerCurrentValuesArgs is returned instead
        /// of null.
        /// </summary>
        public LoggerCurrentValuesArgs ReadAllValues(BoardProperties.BoardType eDestinationBoard)
        {
            LoggerCurrentValuesArgs res = null;
            string command = LoggerCmd.QueryReadAllValuesCommand(eDestinationBoard);
            if (SendCommand(command, XiLogLoggerCmdFlags.LoggerCurrentValues))
            {
                res = ((LoggerCurrentValuesArgs)GetXiLogResponse(XiLogLoggerCmdFlags.LoggerCurrentValues).LastResponseEventArgs.Clone() as LoggerCurrentValuesArgs);
            }
            if (!IsSerial)
            {
                res = new LoggerCurrentValuesArgs();
            }
            return res;
        }

        /// <summary>
        /// Rejects an initial delay under 30 seconds with the srMinDelay text followed by "30". For
        /// example, 20 s throws and 30 s is passed on to the base test.
        /// </summary>
        public override bool SignalTest(ref TimeSpan tsInitialDelay, ref TimeSpan tsSampleInterval, ref int iMaxSamples, ref TimeSpan tsTotalTimeForTest)
        {
            if (tsInitialDelay.TotalSeconds < 30)
                throw new Exception(String.Format("{0}{1}", GetResourceString("srMinDelay"), (30).ToString())); 
            return base.SignalTest(ref tsInitialDelay, ref tsSampleInterval, ref iMaxSamples, ref tsTotalTimeForTest);
        }

        /// <summary>
        /// Reads all values from board Ignore. A missing result or a negative strength both give 0.
        /// </summary>
        public int GetSignalStrength()
        {
            LoggerCurrentValuesArgs res = ReadAllValues(BoardProperties.BoardType.Ignore);
            if (res != null && res.SignalStrength >= 0)
                return res.SignalStrength ;
            else return 0;
        }

        /// <summary>
        /// Always returns true, so callers must check the outputs instead. A send that returns
        /// false sets the time to TimeSpan.MaxValue and marks it disabled.
        /// </summary>
        public bool GetMessageTransmitTime(out TimeSpan tsTransmissionTime, out bool bEnabled)
        {
            if (SendCommand(LoggerCmd.QueryMessageTransmitTimeCommand(), XiLogLoggerCmdFlags.MessageTransmitTime))
            {
                MessageReceiveTimeResponseEventArgs response = (MessageReceiveTimeResponseEventArgs)GetXiLogResponse(XiLogLoggerCmdFlags.MessageTransmitTime).LastResponseEventArgs as MessageReceiveTimeResponseEventArgs;
                tsTransmissionTime = response.ReceiveTime;
                bEnabled = response.Enabled;
            }
            else
            {
                tsTransmissionTime = TimeSpan.MaxValue;
                bEnabled = false;
            }
            return true;
        }

        public void SetMessageTransmitTime(TimeSpan tsTransmissionTime, bool bEnabled)
        {
            string cmd = LoggerCmd.SetMessageTransmitTimeCommand(tsTransmissionTime, bEnabled);
            SendCommand(cmd, XiLogLoggerCmdFlags.MessageTransmitTime);
        }

        /// <summary>
        /// Newer software (later than 3.1, or a water quality logger) sends an analogue value query
        /// and returns -1 if the send returns false. Software 3.1 or earlier instead sends the
        /// auto-calibration query through SetAutoCalibration and returns its count.
        /// </summary>
        public int GetAnalogueValue(BoardProperties.BoardType board)
        {
            if (!IsSoftwareVersion3Pt1OrEarlier)
            {
                int iReading = -1;
                string command = LoggerCmd.GetQueryAnalogueValueCommand(board);
                if (SendCommand(command, XiLogLoggerCmdFlags.AnalogueValue))
                {
                    iReading = ((AnalogueCountsResponseEventArgs)GetXiLogResponse(XiLogLoggerCmdFlags.AnalogueValue).LastResponseEventArgs as AnalogueCountsResponseEventArgs).Value;
                }
                return iReading;
            }
            return SetAutoCalibration(board);
        }

        /// <summary>
        /// On 3.1 or earlier this returns true when the count from GetAnalogueValue is positive.
        /// Otherwise it sends an auto-zero command whose format the version check picks, and always
        /// returns true. That send goes through the base SendCommand, so a failed send does not
        /// throw here.
        /// </summary>
        public bool SendAutoCalibration(BoardProperties.BoardType a_enDestinationBoardType)
        {
            bool bAutoCalibrationError = false;

            if (IsSoftwareVersion3Pt1OrEarlier)
            {
                bAutoCalibrationError = GetAnalogueValue(a_enDestinationBoardType) > 0 ? true : false;
            }
            else
            {
                string sCommand = "";
                if (IsSoftwareVersionLaterThan3Pt1)
                    sCommand = LoggerCmd.QueryAutoZeroLaterThan3pt1(a_enDestinationBoardType);
                else
                    sCommand = LoggerCmd.QueryAutoZero3pt1orEarlier(a_enDestinationBoardType);
                base.SendCommand(sCommand, (XiLogBaseCommandFlags)XiLogLoggerCmdFlags.AutoZero);
                bAutoCalibrationError = true;
            }

            return bAutoCalibrationError;
        }

        /// <summary>
        /// Returns -1 when the send returns false; otherwise it returns the count from the ACAL
        /// reply for that board.
        /// </summary>
        public int SetAutoCalibration(BoardProperties.BoardType eBoardNum)
        {
            int iSetCalibrationResponse = -1;
            string command = LoggerCmd.GetQueryAutoCalibrationCommand(eBoardNum);
            if (SendCommand(command, XiLogLoggerCmdFlags.AutoCalibration))
            {
                iSetCalibrationResponse = ((AnalogueCountsResponseEventArgs)GetXiLogResponse(XiLogLoggerCmdFlags.AutoCalibration).LastResponseEventArgs as AnalogueCountsResponseEventArgs).Value;
            }
            return iSetCalibrationResponse;
        }

        public LoggerType CurrentLoggerType
        {
            get
            {
                return m_LoggerType;
            }
        }

        /// <summary>
        /// Both channel counts come from m_LoggerType, so they reflect what Connect and
        /// GetLoggerInformation stored there.
        /// </summary>
        protected override int GetAnalogueChannelCount()
        {
            return m_LoggerType.NumberAnalogueChannels;
        }
        
        protected override int GetDigitalChannelCount()
        {
            return m_LoggerType.NumberDigitalChannels;
        }

        /// <summary>
        /// If the send returns false, the ref arguments are left exactly as the caller passed them.
        /// </summary>
        public void GetAnalogueChannelConfigDetails(BoardProperties.BoardType eBoardNum, ref double a_dblOffset, ref double a_dblPCAL)
        {
            if (SendCommand(LoggerCmd.GetQueryAnalogueChannelConfigCommand(eBoardNum), XiLogLoggerCmdFlags.AnalogueChannelConfig))
            {
                AnalogueChannelArgs response = (AnalogueChannelArgs)GetXiLogResponse(XiLogLoggerCmdFlags.AnalogueChannelConfig).LastResponseEventArgs as AnalogueChannelArgs;
                a_dblOffset = response.ZeroOffset;
                a_dblPCAL = response.Sensitivity;
            }
        }

        /// <summary>
        /// Returns the stored reply object itself, not a clone, or null when the send returns
        /// false.
        /// </summary>
        public AnalogueChannelArgs GetAnalogueChannelConfigDetails( BoardProperties.BoardType eBoardNum)
        {
            if (SendCommand(LoggerCmd.GetQueryAnalogueChannelConfigCommand(eBoardNum), XiLogLoggerCmdFlags.AnalogueChannelConfig))
            {
                return (AnalogueChannelArgs)GetXiLogResponse(XiLogLoggerCmdFlags.AnalogueChannelConfig).LastResponseEventArgs as AnalogueChannelArgs;
            }
            return null;
        }

        /// <summary>
        /// Returns a clone of the stored CCD reply, or null when the send returns false.
        /// </summary>
        public DigitalChannelArgs GetDigitalChannelConfig(BoardProperties.BoardType eDestinationBoard)
        {
            DigitalChannelArgs res = null;
            string command = LoggerCmd.QueryDigitalChannelConfigCommand(eDestinationBoard);
            if (SendCommand(command, XiLogLoggerCmdFlags.DigitalChannelConfig))
            {
                res = (DigitalChannelArgs)GetXiLogResponse(XiLogLoggerCmdFlags.DigitalChannelConfig).LastResponseEventArgs.Clone() as DigitalChannelArgs;
            }
            return res;
        }

        /// <summary>
        /// An empty command from the builder means there is nothing to send, and that counts as
        /// success.
        /// </summary>
        public bool SetAnalogueChannelConfig(AnalogueChannelArgs args, BoardProperties.BoardType eBoardNum)
        {
            string cmd = LoggerCmd.SetAnalogueChannelConfigCommand(args, eBoardNum);
            if (cmd.Length == 0)
                return true;            
            return SendCommand(cmd, XiLogLoggerCmdFlags.AnalogueChannelConfig);
        }

        /// <summary>
        /// Sends only when the builder produced a non-empty command. The send result is not
        /// returned.
        /// </summary>
        public void SetDigitalChannelConfig(BoardProperties.BoardType eBoardNum, DigitalChannelArgs objDigitalChannelArgs)
        {
            string strCommand = LoggerCmd.SetDigitalChannelConfigCommand(eBoardNum, objDigitalChannelArgs);
            if (strCommand.Length > 0)
                SendCommand(strCommand, XiLogLoggerCmdFlags.DigitalChannelConfig);
        }

        /// <summary>
        /// On serial the reply is cloned and its description becomes the logger type's name. This
        /// never returns null: on non-serial comms, or when there is no reply, an empty args object
        /// is returned.
        /// </summary>
        public virtual LoggerInformationResponseEventArgs GetLoggerInformation()
        {
            LoggerInformationResponseEventArgs resp = null;
            if (SendCommand(LoggerCmd.QueryLoggerInformationCommand(), TextLoggerCommandFlags.LoggerInformation))
            {
                if (IsSerial)
                {
                    resp = (LoggerInformationResponseEventArgs)GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs.Clone() as LoggerInformationResponseEventArgs;
                    m_LoggerType.Name = resp.LoggerDescription;
                }
            }
            if (resp == null)
                resp = new LoggerInformationResponseEventArgs();
            return resp;
        }

        /// <summary>
        /// Builds a new LoggerType from the description and returns it. Apart from the Name set
        /// inside GetLoggerInformation, m_LoggerType is not replaced.
        /// </summary>
        public LoggerType GetLoggerType()
        {
            LoggerInformationResponseEventArgs res = GetLoggerInformation();
            if (res != null)
                return new LoggerType(res.LoggerDescription);
            return null;
        }

        /// <summary>
        /// Returns the reply parameters joined with commas, or an empty string when the send
        /// returns false.
        /// </summary>
        public string GetHostNumber(int number)
        {
            string res = "";
            if (SendCommand(LoggerCmd.GetHostNumber(number), XiLogLoggerCmdFlags.HostNumber))
            {
                res = GetStringResponse(XiLogLoggerCmdFlags.HostNumber);
            }
            return res;
        }
        
        public string GetAlarmPhoneNumber(int number)
		{
			string res = "";
			if (SendCommand(LoggerCmd.GetAlarmPhoneNumber(number), XiLogLoggerCmdFlags.AlarmNumber))
			{
				res = GetStringResponse(XiLogLoggerCmdFlags.AlarmNumber);
			}
			return res;
		}
        
        public void SetHostNumber(int number, string phoneNumber)
        {
            SendCommand(LoggerCmd.SetHostNumber(number, phoneNumber), XiLogLoggerCmdFlags.HostNumber);
        }

        public void SetAlarmNumber(int number, string phoneNumber)
        {
            SendCommand(LoggerCmd.SetAlarmNumber(number, phoneNumber), XiLogLoggerCmdFlags.AlarmNumber);
        }

        /// <summary>
        /// A reply such as "30" gives 30, and no reply gives 0. A reply that is not a single
        /// integer, for example several joined parameters, makes int.Parse throw FormatException.
        /// </summary>
        public int GetAlarmStandby()
		{
			string res = "";
			if (SendCommand(LoggerCmd.GetAlarmStandby(), XiLogLoggerCmdFlags.AlarmStandy))
			{
				res = GetStringResponse(XiLogLoggerCmdFlags.AlarmStandy);
			}
            if (res.Length > 0)
                return int.Parse(res);
            else
                return 0;
		}
        
		public void SetAlarmStandby(int mins)
        {
			SendCommand(LoggerCmd.SetAlarmStandby(mins), XiLogLoggerCmdFlags.AlarmStandy);
        }

        /// <summary>
        /// Returns the stored SS reply as StartEndDaysArgs. It is null when the send fails, there
        /// is no reply, or the reply is of another type.
        /// </summary>
        public StartEndDaysArgs GetStandby()
        {
            if (SendCommand(LoggerCmd.GetStandby(), XiLogLoggerCmdFlags.Standby))
            {
                object obj = GetResponse(XiLogLoggerCmdFlags.Standby);
                if (obj != null)
                {
                    return obj as StartEndDaysArgs;
                }
            }
            return null;
        }

        /// <summary>
        /// The command text comes from args.ToString(), so args must not be null.
        /// </summary>
        public void SetStandby(StartEndDaysArgs args)
        {
            SendCommand(LoggerCmd.SetStandby(args.ToString()), XiLogLoggerCmdFlags.Standby);
        }

        /// <summary>
        /// Sends a GDP query at the fixed early bound and then at the fixed late bound, and takes
        /// the date in the first parameter of each reply. Returns the start and end of the logged
        /// range, or null if either query or reply fails.
        /// </summary>
        public DateTime[] GetLogDateRange()
        {
            DateTime dtStart = new DateTime(2000, 1, 2, 0, 0, 0, 0);
            DateTime dtEnd = new DateTime(2099, 12, 31, 0, 0, 0, 0);

            string cmd = LoggerCmd.GetGDP(dtStart);
            if (SendCommand(cmd, XiLogLoggerCmdFlags.GDP))
            {
                string[] res = GetStringResponses(XiLogLoggerCmdFlags.GDP);
                if (res != null && res.Length > 0)
                {
                    dtStart = GetDate(res[0]);
                    cmd = LoggerCmd.GetGDP(dtEnd);
                    if (SendCommand(cmd, XiLogLoggerCmdFlags.GDP))
                    {
                        res = GetStringResponses(XiLogLoggerCmdFlags.GDP);
                        if (res != null && res.Length > 0)
                        {
                            dtEnd = GetDate(res[0]);
                            return new DateTime[] { dtStart, dtEnd };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Software 3.1 or earlier uses the board-less GDP query. The reply needs at least three
        /// parameters: [1] is the page in decimal and [2] is the address in hex. For example,
        /// parameters (date, "2", "0x1A2F") give page 2 and address 6703.
        /// </summary>
        private bool GetStartAddressGDP(BoardProperties.BoardType board, DateTime dt, ref uint address, ref int page)
        {
            string cmd;
            if (IsSoftwareVersion3Pt1OrEarlier)
                cmd = LoggerCmd.GetGDP(dt);
            else
                cmd = LoggerCmd.GetGDP(board, dt);
            if (SendCommand(cmd, XiLogLoggerCmdFlags.GDP))
            {
                string[] res = GetStringResponses(XiLogLoggerCmdFlags.GDP);
                if (res != null && res.Length > 2)
                {
                    page = int.Parse(res[1]);
                    address = (uint)HextoUInt(res[2]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the day's start page and address, then reads BufferSize bytes in chunks of at most
        /// 60 on that page and hands them to PopulateDay. Example with 150 bytes: reads of 60, 60
        /// and 30, leaving 0. The do-while always reads at least once, so a BufferSize of 0 still
        /// reads one 60-byte chunk. A null chunk makes AddRange throw ArgumentNullException.
        /// </summary>
        public DailyReportArgs GetLogDataSerial(BoardProperties.BoardType board, DateTime dt)
        {
            uint address = 0;
            int page = 0;

            if (!GetStartAddressGDP(board, dt, ref address, ref page))
                throw new Exception(String.Format(XiLogRes.GetResourceString("srFailedToGetData"), board.ToString(), dt.ToString()));

            DailyReportArgs data = new DailyReportArgs(dt);
            int iNumberBytes = data.BufferSize;
            int iBytesReceived = 0;
            int iChunkSize = 60;
            int iBytesLeft = iNumberBytes;
            ArrayList arrlistTotalBuffer = new ArrayList();

            do
            {
                byte[] tmpBuf = ReadMemory(board, address, iChunkSize, page);
                arrlistTotalBuffer.AddRange(tmpBuf);
                address += (uint)iChunkSize;

                if (iBytesLeft <= iNumberBytes)
                    iBytesLeft -= iChunkSize;
                iBytesReceived += iChunkSize;

                if (iBytesLeft < iChunkSize)
                {
                    iChunkSize = iBytesLeft;
                }
            }
            while (iBytesLeft > 0);
           
            data.PopulateDay(arrlistTotalBuffer);
            return data;
        }

        /// <summary>
        /// Sends the RDR request with the false option under the RDRF flag. Nothing is returned, so
        /// the reply reaches callers only through the stored response or subscribed handlers.
        /// </summary>
        public void GetRDRF(BoardProperties.BoardType board, DateTime date)
        {
            string command = LoggerCmd.GetRDR(board, date, false);
            SendCommand(command, XiLogLoggerCmdFlags.RDRF);
        }
        
        /// <summary>
        /// Same as GetRDRF but with the true option, under the RDRP flag.
        /// </summary>
        public void GetRDRP(BoardProperties.BoardType board, DateTime date)
        {
            string command = LoggerCmd.GetRDR(board, date, true);
            SendCommand(command, XiLogLoggerCmdFlags.RDRP);
        }

        /// <summary>
        /// Uses only the hours, minutes and seconds of the span and drops whole days. For example,
        /// 1 day 2 h 3 m 4 s as an advance sends "TC=+02:03:04". A span with negative components
        /// makes the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        private bool SetTimeTC(TimeSpan ts, bool advance)
        {
            DateTime dt = new DateTime(2000, 1,1, ts.Hours, ts.Minutes, ts.Seconds, 0);
            string strCmd = String.Format("{0}={1}{2}", "TC", advance ? "+":"-", dt.ToString("HH:mm:ss"));
            return SendCommand(strCmd, TextLoggerCommandFlags.SetTimeSynchronisation);
        }

        public bool SetTimeAdvance(TimeSpan ts)
        {
            return SetTimeTC(ts, true);
        }

        public bool SetTimeRetard(TimeSpan ts)
        {
            return SetTimeTC(ts, false);
        }

        /// <summary>
        /// Returns the stored DES reply as StartEndDaysArgs, or null.
        /// </summary>
        public StartEndDaysArgs GetEventWindow()
        {
            if (SendCommand(LoggerCmd.GetEventWindow(), XiLogLoggerCmdFlags.EventWindow))
            {
                object obj = GetResponse(XiLogLoggerCmdFlags.EventWindow);
                if (obj != null)
                {
                    return obj as StartEndDaysArgs;
                }
            }
            return null;
        }

        /// <summary>
        /// The command text comes from args.ToString(), so args must not be null.
        /// </summary>
        public void SetEventWindow(StartEndDaysArgs args)
        {
            SendCommand(LoggerCmd.SetEventWindow(args.ToString()), XiLogLoggerCmdFlags.EventWindow);
        }

        /// <summary>
        /// Fills the caller's Triggers object from the joined reply parameters. It is left
        /// untouched when the send returns false or the reply is empty.
        /// </summary>
        public void GetDailyEventTriggers(BoardProperties.BoardType board, bool IsAnalogue, Triggers triggers)
        {
            string command = LoggerCmd.GetDailyEventTrigger(IsAnalogue, board);
            if (SendCommand(command, XiLogLoggerCmdFlags.DailyEventTrigger))
            {
                string res = GetStringResponse(XiLogLoggerCmdFlags.DailyEventTrigger);
                if (res.Length > 0)
                {
                    triggers.Parse(res);
                }
            }
        }

        /// <summary>
        /// Builds the command from the caller's Triggers for the given board and channel kind. The
        /// send result is ignored.
        /// </summary>
        public void SetDailyEventTriggers(BoardProperties.BoardType board, bool IsAnalogue, Triggers triggers)
        {
            string res = LoggerCmd.SetDailyEventTrigger(board, IsAnalogue, triggers);
            SendCommand(res, XiLogLoggerCmdFlags.DailyEventTrigger);
        }

        /// <summary>
        /// Same pattern as GetDailyEventTriggers, using the WindowedEventTrigger flag.
        /// </summary>
        public void GetWindowedEventTriggers(BoardProperties.BoardType board, bool IsAnalogue, Triggers triggers)
        {
            string command = LoggerCmd.GetWindowedEventTrigger(IsAnalogue, board);
            if (SendCommand(command, XiLogLoggerCmdFlags.WindowedEventTrigger))
            {
                string res = GetStringResponse(XiLogLoggerCmdFlags.WindowedEventTrigger);
                if (res.Length > 0)
                {
                    triggers.Parse(res);
                }
            }
        }

        public void SetWindowedEventTriggers(BoardProperties.BoardType board, bool IsAnalogue, Triggers triggers)
        {
            string res = LoggerCmd.SetWindowedEventTrigger(board, IsAnalogue, triggers);
            SendCommand(res, XiLogLoggerCmdFlags.WindowedEventTrigger);
        }

        public void SetFlashFiringTable(int Index, int Value)
        {
            SendCommand(LoggerCmd.SetFlashFiringTable(Index, Value), XiLogLoggerCmdFlags.FlashFiringTable);
        }

        /// <summary>
        /// Returns the joined reply parameters. It returns null, not an empty string, when the send
        /// returns false or no reply is stored.
        /// </summary>
        public string GetFlashFiringTable()
        {
            if (SendCommand(LoggerCmd.GetFlashFiringTable(), XiLogLoggerCmdFlags.FlashFiringTable))
            {
                object obj = GetResponse(XiLogLoggerCmdFlags.FlashFiringTable);
                if (obj != null)
                {
                    return GetStringResponse(XiLogLoggerCmdFlags.FlashFiringTable);
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns true. On serial a failed send throws instead.
        /// </summary>
        public bool BlankLogger()
        {
            string cmd = LoggerCmd.BlankLogger();
            if (SendCommand(cmd, XiLogLoggerCmdFlags.Blank))
            {
                GetXiLogResponse(XiLogLoggerCmdFlags.Blank).LastResponseEventArgs.Clone();
            }
            return true;
        }

        /// <summary>
        /// Taken from the last logger information reply. It is 0 on non-serial comms with no reply
        /// and throws on serial with no reply; the same rule applies to PressureRating and
        /// SerialNumber.
        /// </summary>
        public double HardwareVersion
        {
            get
            {
                double res = 0;
                if (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
                {
                    res = ((LoggerInformationResponseEventArgs)GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs as LoggerInformationResponseEventArgs).HardwareVersion;
                }
                else if (CommsType == CommsType.SERIAL)
                {
                    throw new LoggerDataNotYetRetrievedException();
                }
                return res;
            }
        }

        /// <summary>
        /// Reads the version from the stored logger information reply instead of sending a query,
        /// and caches it in m_SWVersion for the version checks. On non-serial comms with no reply
        /// it caches 0, which IsSoftwareVersionUnknown reports as unknown.
        /// </summary>
        public double GetSoftwareVersion()
        {
            double res = 0;
            if (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
            {
                LoggerInformationResponseEventArgs args = ((LoggerInformationResponseEventArgs)GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs as LoggerInformationResponseEventArgs);
                res = args.SoftwareVersion;
            }
            else if (CommsType == CommsType.SERIAL)
            {
                throw new LoggerDataNotYetRetrievedException();
            }
            m_SWVersion.Version = res;
            return res;
        }

        /// <summary>
        /// A water quality logger counts as later than 3.1 whatever its number. Because of ||,
        /// IsWaterQualityLogger is only evaluated, and can only throw, when the version is not
        /// above 3.1.
        /// </summary>
        public bool IsSoftwareVersionLaterThan3Pt1
        {
            get
            { 
                return m_SWVersion > 3.1 || IsWaterQualityLogger;
            }
        }

        /// <summary>
        /// Compares the cached double exactly against 3.1, and a water quality logger never
        /// matches.
        /// </summary>
        public bool IsSoftwareVersion3Pt1
        {
            get
            {
                return m_SWVersion.Version == 3.1 && !IsWaterQualityLogger;
            }
        }
        /// <summary>
        /// Because of &amp;&amp;, the water quality check (which can throw on serial) runs only
        /// when the version is 3.1 or lower. This includes the initial 0.0 before
        /// GetSoftwareVersion has run.
        /// </summary>
        public bool IsSoftwareVersion3Pt1OrEarlier
        {
            get
            {
                return m_SWVersion <= 3.1 && !IsWaterQualityLogger;         
            }
        }

        /// <summary>
        /// A water quality logger counts as 3.9 or later whatever its number.
        /// </summary>
        public bool IsSoftwareVersion3Pt9OrLater
        {
            get
            {
                return m_SWVersion >= 3.9 || IsWaterQualityLogger;
            }
        }

        /// <summary>
        /// True when the logger description contains "XILOGQ" in any letter case, so a description
        /// such as "XiLogQ" matches. It throws on serial before a logger information reply exists.
        /// </summary>
        public bool IsWaterQualityLogger
        {
            get
            {
                bool bIsWaterQualityLogger = false;

                if (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
                {
                    bIsWaterQualityLogger = ((ILogger)this).LoggerDescription.ToUpper().IndexOf("XILOGQ") >= 0;
                }
                else if (CommsType == CommsType.SERIAL)
                {
                    throw new LoggerDataNotYetRetrievedException();
                }
                return bIsWaterQualityLogger;
            }
        }

        /// <summary>
        /// The version counts as unknown when it is 0 (the initial value, or no information on
        /// non-serial comms) or NaN.
        /// </summary>
        public bool IsSoftwareVersionUnknown
        {
            get
            {
                return (m_SWVersion.Version == 0 || double.IsNaN(m_SWVersion.Version));
            }
        }

        public double PressureRating
        {
            get
            {
                double res = 0;
                if (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
                {
                    res = ((LoggerInformationResponseEventArgs)GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs as LoggerInformationResponseEventArgs).PressureRating;
                }
                else if (CommsType == CommsType.SERIAL)
                {
                    throw new LoggerDataNotYetRetrievedException();
                }
                return res;
            }
        }
        #endregion Command Handler

        #region Properties
        public string SerialNumber
        {
            get
            {
                string res = "";
                if (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
                {
                    res = ((LoggerInformationResponseEventArgs)GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs as LoggerInformationResponseEventArgs).SerialNumber;
                }
                else if (CommsType == CommsType.SERIAL)
                {
                    throw new LoggerDataNotYetRetrievedException();
                }
                return res;
            }
        }

        /// <summary>
        /// Adds the digital and analogue channel counts exposed by the base class.
        /// </summary>
        public int AvailableChannelCount
        {
            get { return NumDigitalChannels + NumAnalogueChannels; }
        }

        /// <summary>
        /// Requires that some EE read reply exists, as the build options read in Connect produces,
        /// and not a logger information reply. The flag itself comes from the packed values in
        /// m_LoggerType.
        /// </summary>
        public bool HasInternalTransducer
        {
            get
            {
                bool bHasInternalTransducer = false;
                if (GetTextResponse(TextLoggerCommandFlags.EERead).LastResponseEventArgs != null)
                {
                    bHasInternalTransducer = m_LoggerType.InternalTransducer;
                }
                else if (CommsType == CommsType.SERIAL)
                {
                    throw new LoggerDataNotYetRetrievedException();
                }
                return bHasInternalTransducer;
            }
        }

        /// <summary>
        /// Same guard as HasInternalTransducer. The flag comes from the packed values in
        /// m_LoggerType.
        /// </summary>
        public bool Is8BitA2DOnly
        {
            get
            {
                bool b = false;
                if (GetTextResponse(TextLoggerCommandFlags.EERead).LastResponseEventArgs != null)
                {
                    b = m_LoggerType._8BitAToDOnly;
                }
                else if (CommsType == CommsType.SERIAL)
                {
                    throw new LoggerDataNotYetRetrievedException();
                }
                return b;
            }
        }        
        #endregion
    }
}
