using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Threading;
using DalleRex.CommonLib;
using DalleRex.CommonData;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.HW.Args;
using Valmebex.Logger.XiLog.HW.Utilities;


namespace Valmebex.Logger.XiLog.HW.Properties
{
    /// <summary>
    /// Summary description for XiLogProperties.
    /// </summary>
    public class XiLogProperties
    {
        private LoggerInformationResponseEventArgs m_LoggerInfo;

        private string m_Name;
        private string m_PhoneNumber;
        private string m_HostName;
        private string m_Notes;

        //logger stuff
        private string m_HN1;

        private XiLogClock m_Clock;
        private Hashtable m_DirtyFlags;
        private bool m_bCommissioning;
        private bool m_bMRT;
        private DateTime m_dtMRT;
        private bool m_bMTT;
        private DateTime m_dtMTT;
        private StartEndDaysArgs m_Standby;
        private StartEndDaysArgs m_EventWindow;
        private int m_AlarmStandby;
        private string m_AN1;
        private string m_AN2;

        private LoggerType m_LoggerType;

        private SWVersionProperties m_SWVersion = new SWVersionProperties(0);

        private bool m_Loading;
        private int m_SignalStrength;

        /// <summary>
        /// Available to break out of methods that run continuously
        /// i.e. download, upload
        /// </summary>
        private bool m_Cancel = false;

        //actual channels
        private ArrayList m_Channels;

        //hardware boards
        private ArrayList m_Boards;

        DigitalChannelProperties[] m_DigitalChannels;
        AnalogueChannelProperties[] m_AnalogueChannels;

        /// <summary>
        /// Raised when the download or upload completes
        /// </summary>
        public event UploadEvent evtUploadComplete;
        /// <summary>
        /// Raised when an exception has occured
        /// </summary>
        public event FailEvent evtFailed;
        /// <summary>
        /// Raised whilst step through the upload
        /// </summary>
        public event MessageEvent evtUploadStep;
        /// <summary>
        /// This is raised whenever one of the property changes (excepet whilst loading)
        /// </summary>
        public event PropertyChanged evtPropertyChanged;

        //flag to chack that downloadchanges is complete and connection closed
        private bool m_blnDownloadPassed = true;
        private bool m_blnLoadChannels = true;
        private bool m_blnDownloadThreaded = false;

        XiLogLogger m_objLogger;

        #region Required for ExProperty usage

        /// <summary>
        /// Constructor - setting the type to that specified
        /// </summary>
        /// <param name="strXiLogType"></param>
        public XiLogProperties(string strXiLogType) : this()
        {
            this.LoadType(strXiLogType, true);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public XiLogProperties()
        {
            Init(true);
        }

        /// <summary>
        /// Initialise all the variables
        /// </summary>
        private void Init(bool eraseChannels)
        {
            m_LoggerInfo = new LoggerInformationResponseEventArgs();

            if (m_LoggerType == null)
                m_LoggerType = new LoggerType(LoggerType.LoggerTypeEnum.Unknown);

            m_Name = "";
            m_Notes = "";

            //Init the loggers clock variables
            DateTime now = DateTime.Now;

            m_PhoneNumber = "";
            m_Notes = "";
            m_HN1 = "";
            m_bCommissioning = false;
            m_DirtyFlags = new Hashtable();
            m_bMRT = false;
            m_bMTT = false;
            // The default MTT time is 07:00 and the default MRT time is 15:00, both on today's
            // date.
            m_dtMTT = new DateTime(now.Year, now.Month, now.Day, 7, 0, 0, 0);
            m_dtMRT = new DateTime(now.Year, now.Month, now.Day, 15, 0, 0, 0);
            m_AN1 = "";
            m_AN2 = "";
            m_AlarmStandby = 0;

            m_HostName = "";

            if (m_Standby != null)
                m_Standby.Reset();

            if (m_EventWindow != null)
                m_EventWindow.Reset();

            // With eraseChannels false the channel and board lists and the dirty flags are kept,
            // so Reset can reset them in place.
            if (eraseChannels)
            {
                LoadType();
                ClearDirtyFlags();
            }
        }

        /// <summary>
        /// Resets the whole logger to the 'UnSet' state.
        /// This will make it request what hardware is installed
        /// when the LoadType method is subsequently called.
        /// </summary>
        public void Reset()
        {
            string strPhoneNo = m_PhoneNumber;

            Init(false);

            // Reset keeps the phone number used to reach the unit and clears every other setting.
            m_PhoneNumber = strPhoneNo;

            foreach (ChannelProperties chan in this.Channels)
            {
                chan.Reset();
            }

            foreach (BoardProperties brd in this.Boards)
            {
                brd.Reset();
            }

            // The Clock getter creates the clock on first use, so this call never finds it null.
            this.Clock.Reset();

        }

        /// <summary>
        /// Available to break out of methods that run continuously
        /// i.e. download, upload
        /// </summary>
        public bool Cancel
        {
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }

        /// <summary>
        /// <b>Internal Use Only</b>
        /// This is set to true during upload/download 
        /// to stop multiple dirty flags being set
        /// </summary>
        internal bool Loading
        {
            get { return m_Loading; }
            set { m_Loading = value; }
        }

        public int SignalStrengthEx
        {
            get { return m_SignalStrength; }
            set { m_SignalStrength = value; }
        }
        #endregion

        #region Core Information

        /// <summary>
        /// Name of the logger
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                    SetDirty(Flags.NAME, true);
                }
            }
        }

        /// <summary>
        /// The phone number of the sms unit
        /// </summary>
        public string PhoneNumber
        {
            get { return m_PhoneNumber; }
            set { m_PhoneNumber = value; }
        }

        /// <summary>
        /// The name of the physical unit
        /// </summary>
        public string HostName
        {
            get { return m_HostName; }
            set { m_HostName = value; }
        }

        /// <summary>
        /// User defined notes
        /// </summary>
        public string Notes
        {
            get { return m_Notes; }
            set
            {
                if (m_Notes != value)
                {
                    m_Notes = value;
                    SetDirty(Flags.NOTES, true);
                }
            }
        }

        #endregion

        #region Logger information
        /// <summary>
        /// First phone number to send messages to
        /// </summary>
        public string HostNumber1
        {
            get { return m_HN1; }
            set
            {
                if (m_HN1 != value)
                {
                    m_HN1 = value;
                    SetDirty(Flags.HN1, true);
                }
            }
        }

        /// <summary>
        /// The name of the logger type
        /// E.g. '2kHz Ex'
        /// </summary>
        public string LoggerTypeName
        {
            get 
            {
                // The type is created on first read; the null check after it can no longer fail.
                if (m_LoggerType == null)
                    m_LoggerType = new LoggerType();

                if(m_LoggerType != null)
                    return m_LoggerType.Name; 

                return "";
            }
            set
            {
                m_LoggerType = new LoggerType(value);
            }
        }
        
        /// <summary>
        /// The type of logger
        /// </summary>
        public LoggerType LoggerType
        {
            get { return m_LoggerType; }
            set { m_LoggerType = value; }
        }

        /// <summary>
        /// List of Logger Channels that are currently on
        /// the board
        /// </summary>
        public ArrayList Channels
        {
            get { return m_Channels; }
        }

        /// <summary>
        /// Collection of hardware boards that represent the logger
        /// </summary>
        public ArrayList Boards
        {
            get { return m_Boards; }
        }

        /// <summary>
        /// Logger is an internal board
        /// </summary>
        public bool IsInternal
        {
            get
            {
                return m_LoggerType != null && m_LoggerType.InternalTransducer;
            }
        }

        /// <summary>
        /// The Long string of detailed logger information
        /// </summary>
        public string LoggerDescription
        {
            get { return m_LoggerInfo.LoggerDescription; }
            set { m_LoggerInfo.LoggerDescription = value; }
        }

        /// <summary>
        /// The current Software version of the device
        /// </summary>
        public SWVersionProperties SoftwareVersion
        {
            get { return m_SWVersion; }
        }

        public string SoftwareVersionText
        {
            get { return m_SWVersion.ToString(); }
        }

        /// <summary>
        /// Logger is is rated for <PressureRating>.
        /// </summary>
        public double PressureRating
        {
            get { return m_LoggerInfo.PressureRating; }
            set { m_LoggerInfo.PressureRating = value; }
        }

        /// <summary>
        /// The current hardware version of the device
        /// </summary>
        public double HardwareVersion
        {
            get { return m_LoggerInfo.HardwareVersion; }
            set { m_LoggerInfo.HardwareVersion = value; }
        }

        /// <summary>
        /// The Serial number of the device 
        /// </summary>
        public string SerialNumber
        {
            get { return m_LoggerInfo.SerialNumber; }
            set { m_LoggerInfo.SerialNumber = value; }
        }

        /// <summary>
        /// Main logger battery charge
        /// </summary>
        public double MainBattery
        {
            get
            {
                // Battery and signal values come only from the first board and read as zero or
                // empty before any board exists.
                if (this.Boards.Count > 0)
                    return ((BoardProperties)this.Boards[0]).MainBattery;

                return 0.0;
            }
        }

        /// <summary>
        /// Datalogger unit of what the main battery reporting
        /// </summary>
        public string MainBatteryDataUnit
        {
            get
            {
                if (this.Boards.Count > 0)
                    return ((BoardProperties)this.Boards[0]).MainBatteryDataUnit;

                return "";
            }
        }

        /// <summary>
        /// Auxilary logger battery charge
        /// </summary>
        public double AuxBattery
        {
            get
            {
                if (this.Boards.Count > 0)
                    return ((BoardProperties)this.Boards[0]).AuxBattery;

                return 0.0;
            }
        }

        /// <summary>
        /// Descrpition of what the auxillary battery reports
        /// </summary>
        public string AuxBatteryDataUnit
        {
            get
            {
                if (this.Boards.Count > 0)
                    return ((BoardProperties)this.Boards[0]).AuxBatteryDataUnit;

                return "";
            }
        }

        /// <summary>
        /// Signal strength at the time of the last upload
        /// </summary>
        public int SignalStrength
        {
            get
            {
                if (Boards.Count > 0)
                {
                    int k = ((BoardProperties)Boards[0]).SignalStrength;
                    // A negative reading from the board is shown as 0.
                    if (k >= 0)
                        return k;
                }

                return 0;
            }
        }

        public string SignalStrengthDataUnit
        {
            get
            {
                if (this.Boards.Count > 0)
                    return ((BoardProperties)this.Boards[0]).SignalStrengthDataUnit;

                return "";
            }
        }
        #endregion

        #region Clock

        /// <summary>
        /// Get the datalogger clock
        /// </summary>
        public XiLogClock Clock
        {
            get
            {
                if (m_Clock == null)
                    m_Clock = new XiLogClock();

                return m_Clock;
            }
        }
        #endregion

        #region Misc

        /// <summary>
        /// Commissioning Mode - Standby ignored when on
        /// </summary>
        public bool Commissioning
        {
            get { return m_bCommissioning; }
            set
            {
                // Unlike the other setters, this marks the flag dirty even when the value is
                // unchanged.
                m_bCommissioning = value;
                SetDirty(Flags.COMMISSIONING, true);
            }
        }

        /// <summary>
        /// The loggers stanby time
        /// </summary>
        public StartEndDaysArgs Standby
        {
            get
            {
                if (m_Standby == null)
                    m_Standby = new StartEndDaysArgs();

                return m_Standby;
            }
        }

        /// <summary>
        /// The loggers event window
        /// </summary>
        public StartEndDaysArgs EventWindow
        {
            get
            {
                if (m_EventWindow == null)
                    m_EventWindow = new StartEndDaysArgs();

                return m_EventWindow;
            }
        }
        #endregion

        #region Messaging

        /// <summary>
        /// Messages are sent to the host number at the time specified
        /// </summary>
        public DateTime TimeMRT
        {
            get { return m_dtMRT; }
            set
            {
                if (m_dtMRT != value)
                {
                    m_dtMRT = value;
                    SetDirty(Flags.MRT, true);
                }
            }
        }

        /// <summary>
        /// String that the upload time should be sent
        /// </summary>
        public DateTime TimeMTT
        {
            get { return m_dtMTT; }
            set
            {
                if (m_dtMTT != value)
                {
                    m_dtMTT = value;
                    SetDirty(Flags.MTT, true);
                }
            }
        }

        /// <summary>
        /// Whether the logger should send messages between the times stated
        /// in the event window
        /// </summary>
        public bool FlagMRT
        {
            get { return m_bMRT; }
            set
            {
                if (m_bMRT != value)
                {
                    m_bMRT = value;
                    SetDirty(Flags.MRT, true);
                }
            }
        }

        /// <summary>
        /// The whether the system should send daily/morning mesages at 
        /// the time stated
        /// </summary>
        public bool FlagMTT
        {
            get { return m_bMTT; }
            set
            {
                if (m_bMTT != value)
                {
                    m_bMTT = value;
                    SetDirty(Flags.MTT, true);
                }
            }
        }

        /// <summary>
        /// When in Alarm state, stop messages for this number
        /// of minutes
        /// </summary>
        public int AlarmStandby
        {
            get { return m_AlarmStandby; }
            set
            {
                if (m_AlarmStandby != value)
                {
                    m_AlarmStandby = value;
                    SetDirty(Flags.ALARM_STANDBY, true);
                }
            }
        }

        /// <summary>
        /// First Alarm phone number
        /// </summary>
        public string AlarmNumber1
        {
            get { return m_AN1; }
            set
            {
                if (m_AN1 != value)
                {
                    m_AN1 = value;
                    SetDirty(Flags.AN1, true);
                }
            }
        }

        /// <summary>
        /// Second alarm phone number
        /// </summary>
        public string AlarmNumber2
        {
            get { return m_AN2; }
            set
            {
                if (m_AN2 != value)
                {
                    m_AN2 = value;
                    SetDirty(Flags.AN2, true);
                }
            }
        }

        #endregion

        #region Channel Access functions
        /// <summary>
        /// Collection of possible Digital channels
        /// </summary>
        public DigitalChannelProperties[] DigitalChannels
        {
            get { return m_DigitalChannels; }
        }

        /// <summary>
        /// Get a collection of the Analogue channels
        /// </summary>
        public AnalogueChannelProperties[] AnalogueChannels
        {
            get { return m_AnalogueChannels; }
        }
        #endregion

        public static int MaxRequestDataReportSMS
        {
            get { return 6; }
        }

        public bool DownloadPassed
        {
            get { return m_blnDownloadPassed; }
        }

        public int TotalDirty
        {
            get
            {
                int i = 0;
                
                foreach (DictionaryEntry dicDirty in m_DirtyFlags)
                {
                    if (dicDirty.Value is bool && (bool)dicDirty.Value)
                    {
                        i++;
                    }
                }

                // Uses m_Channels directly, so this throws if the channel list was never built.
                foreach (ChannelProperties chan in m_Channels)
                {
                    i += chan.TotalDirty;
                }

                return i;
            }
        }

        /// <summary>
        /// Whether any of the settings are dirty (have yet to be downloaded)
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Uses the key count, unlike TotalDirty, which counts only entries that are true.
                if (m_DirtyFlags.Count > 0 ||
                    this.EventWindow.IsDirty ||
                    this.Clock.IsDirty ||
                    this.Standby.IsDirty)
                    return true;

                //check all the channel boards
                foreach (ChannelProperties chan in this.Channels)
                {
                    //do channel event check
                    if (chan.IsDirty || chan.Events.IsDirty)
                        return true;
                }

                return false;
            }
        }

        #region Download Handling

        /// <summary>
        /// Sets all settings as dirty. 
        /// This is so 'DownloadChanges' will set everything
        /// when called.
        /// </summary>
        private void SetDirty()
        {
            Type t = typeof(Flags);
            string[] names = Enum.GetNames(t);

            foreach (string n in names)
            {
                object item = Enum.Parse(t, n);
                if (item != null)
                {
                    this.SetDirty((Flags)item, true);
                }
            }
        }

        /// <summary>
        /// Set a dirty flag
        /// </summary>
        /// <param name="flag">The flag to set dirty</param>
        /// <param name="v">boolean dirty flag</param>
        private void SetDirty(Flags flag, bool v)
        {
            // The flag is stored as a key even when v is false; IsDirty counts keys, so such a
            // flag still counts as dirty until it is removed.
            m_DirtyFlags[flag] = v;

            PropertyChanged(false);
        }

        #region Upload

        /// <summary>
        /// Checks the current connection to the logger is visibly
        /// mathing what this logger is doing.
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public bool CheckLoggerType(XiLogLogger logger)
        {
            if (logger.IsSerial)
            {
                // Only connected serial links are accepted; anything else throws before the type
                // is read.
                if (!logger.SerialPort.IsConnected)
                    throw new Exception(XiLogRes.GetResourceString("srNotConnected"));
            }
            else
                throw new Exception(XiLogRes.GetResourceString("srErrSerialCommsInly"));

            //get the type
            LoggerType t = logger.GetLoggerType();
            if (t != null)
            {
                // On a type mismatch the user is shown a message and false is returned without
                // throwing; a null type from the device is accepted.
                if (t.XiLogType != LoggerType.XiLogType)
                {
                    ModelessMessageBox.Show(string.Format(XiLogRes.GetResourceString("srErrLoggerType"), LoggerType.Name, t.Name), 
                        XiLogRes.GetErrorTitle(), 
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation, 
                        MessageBoxDefaultButton.Button1);
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Remove dirty flag
        /// </summary>
        /// <param name="flag">GEt dirty flag</param>
        public void ClearDirtyFlag(Flags flag)
        {
            m_DirtyFlags.Remove(flag);
        }

        /// <summary>
        /// Clear all dirty flags
        /// </summary>
        public void ClearDirtyFlags()
        {
            m_DirtyFlags.Clear();
            this.EventWindow.IsDirty = false;
            this.Clock.IsDirty = false;
            this.Standby.IsDirty = false;

            foreach (ChannelProperties chan in this.Channels)
            {
                chan.ClearDirtyFlags();
            }
        }



        #region Download New style

        /// <summary>
        /// Synchronous download of only the changed settings; the step count is thrown away.
        /// </summary>
        public bool DownloadChanges(XiLogLogger a_objLogger)
        {
            int intSteps = 0;
            return this.DownloadChanges(a_objLogger, ref intSteps, false);
        }

        /// <summary>
        /// Reset the logger configuartion
        /// </summary>
        /// <param name="a_objLogger"></param>
        /// <param name="a_intSteps"></param>
        /// <param name="a_blnUseSeperateThread">Whether to use a thread to control the download</param>
        /// <returns></returns>
        public bool DownloadChanges(XiLogLogger a_objLogger, ref int a_intSteps, bool a_blnUseSeperateThread)
        {
            bool blnRetVal = false;

            string strMsg = "";
            // An empty host number or a channel with daily reports while MTT is off only warns the
            // user; answering No cancels before anything is sent.
            if(this.HostNumber1.Length == 0)
            {
                strMsg = GetResourceString("srNoHostPhoneNumberReports") + "\r\n";
                blnRetVal = true;
            }

            foreach (ChannelProperties cp in this.Channels)
            {
                if (!this.FlagMTT && cp.DailyReports)
                {
                    strMsg = strMsg + XiLogRes.GetResourceString("srNoReportsSent") + "\r\n";
                    blnRetVal = true;
                }
            }

            if (blnRetVal)
            {
                strMsg = strMsg + GetResourceString("srDoYouWantToContinue");
                if (ModelessMessageBox.Show(strMsg,
                    XiLogRes.GetErrorTitle(),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    return false;
                }
            }

            // Step estimate: one per dirty flag entry, one per dirty channel, plus one for the
            // finishing step. For example, 3 flags and 2 dirty channels give 6.
            a_intSteps = m_DirtyFlags.Count;
            foreach (ChannelProperties objChan in this.Channels)
            {
                if (objChan.IsDirty)
                    a_intSteps++;
            }
            a_intSteps++;

            m_objLogger = a_objLogger;
            m_blnDownloadThreaded = a_blnUseSeperateThread;

            //  start the loader thread
            if (a_blnUseSeperateThread)
            {
                Thread t = new Thread(new ThreadStart(this.DownloadChangesThread));
                t.Start();
            }
            else
                this.DownloadChangesThread();

            return true;
        }

        /// <summary>
        /// Thread to download changed attributes of the logger
        /// </summary>
        private void DownloadChangesThread()
        {
            try
            {
                this.Validate();

                m_blnDownloadPassed = true;
                this.m_Loading = true;

                // Waits two seconds before connecting, which also holds up the synchronous path on
                // the calling thread.
                Thread.Sleep(2000);

                this.Step(GetResourceString("srConnecting"));

                if (!m_objLogger.Connect())
                    throw new Exception(XiLogRes.GetResourceString("srFailedToConnect"));

                m_objLogger.LoggerPhoneNumber = this.PhoneNumber;

                //Loop over key value pairs setting dirty flags
                foreach (DictionaryEntry k in m_DirtyFlags)
                {
                    //if set for update..do so
                    if ((bool)k.Value)
                    {
                        this.Step(String.Format("{0} : {1}", XiLogRes.GetResourceString("srSetting"), k.Key.ToString()));

                        switch ((Flags)k.Key)
                        {
                            case Flags.NAME:
                                m_objLogger.SetLoggerName(this.Name);
                                break;
                            case Flags.NOTES:
                                m_objLogger.SetLoggerNotes(this.Notes);
                                break;
                            case Flags.HN1:
                                m_objLogger.SetHostNumber(1, this.HostNumber1);
                                break;
                            case Flags.COMMISSIONING:
                                m_objLogger.SetCommissioningMode(this.Commissioning);
                                break;
                            case Flags.MTT:
                                // Only hour and minute go to the device; MTT is sent together with
                                // its on/off flag, so changing either the time or the flag resends
                                // both.
                                TimeSpan mttTime = new TimeSpan(0, m_dtMTT.Hour, m_dtMTT.Minute, 0, 0);
                                m_objLogger.SetMessageTransmitTime(mttTime, m_bMTT);
                                break;
                            case Flags.MRT:
                                TimeSpan mrtTime = new TimeSpan(0, m_dtMRT.Hour, m_dtMRT.Minute, 0, 0);
                                m_objLogger.SetMessageReceiveTime(mrtTime, m_bMRT);
                                break;
                            case Flags.ALARM_STANDBY:
                                m_objLogger.SetAlarmStandby(this.m_AlarmStandby);
                                break;
                            case Flags.AN1:
                                m_objLogger.SetAlarmNumber(1, this.m_AN1);
                                break;
                            case Flags.AN2:
                                m_objLogger.SetAlarmNumber(2, this.m_AN2);
                                break;
                        }

                    }
                }

                if (this.Clock.IsDirty)
                {
                    this.Step(String.Format("{0} : {1}", XiLogRes.GetResourceString("srSetting"), XiLogRes.GetResourceString("srClock")));
                    this.Clock.Download(m_objLogger);
                    this.Clock.IsDirty = false;
                }

                if (this.Standby.IsDirty)
                {
                    this.Step(String.Format("{0} : {1}", XiLogRes.GetResourceString("srSetting"), "SS"));
                    m_objLogger.SetStandby(this.Standby);
                    this.Standby.IsDirty = false;
                }

                if (this.EventWindow.IsDirty)
                {
                    this.Step(String.Format("{0} : {1}", XiLogRes.GetResourceString("srSetting"), XiLogRes.GetResourceString("srEventWindow")));
                    m_objLogger.SetEventWindow(this.EventWindow);
                    this.EventWindow.IsDirty = false;
                }
                
                // A progress step is raised for every channel, even a clean one, so the step count
                // in DownloadChanges does not match the number of messages.
                foreach (ChannelProperties channel in this.m_Channels)
                {
                    this.Step(String.Format("{0} : {1}", XiLogRes.GetResourceString("srSetting"), channel.Text));
                    if (channel.IsDirty || channel.Events.IsDirty)
                        channel.DownloadChanges(m_objLogger);
                }

                //clear the dirty flags - in theory we should have downloaded 
                this.ClearDirtyFlags();
            }
            catch (Exception ex)
            {
                m_blnDownloadPassed = false;

                // When nobody listens to evtFailed the exception is rethrown on the synchronous
                // path; on a separate thread DownloadPassed reports the failure instead.
                if (evtFailed != null)
                    this.evtFailed(ex);
                else if (!m_blnDownloadThreaded)
                    throw ex;
            }
            finally
            {
                // Always runs: evtUploadComplete fires and the logger disconnects whether the
                // download passed or failed; DownloadPassed tells which.
                this.Step(GetResourceString("srFinishing"));

                if (evtUploadComplete != null)
                    this.evtUploadComplete();

                //if we are talking to disconnect
                m_objLogger.Disconnect();
                this.m_Loading = false;

                Cursor.Current = Cursors.Default;
            }
        }
        #endregion
        #endregion
        #endregion

        #region Upload Hanlding

        public bool DownloadAll(XiLogLogger logger, ref int Steps, bool useSeperateThread)
        {
            //set all dirty flags to be true
            this.SetDirty();
            this.Clock.IsDirty = true;
            this.Standby.IsDirty = true;
            this.EventWindow.IsDirty = true;

            foreach (ChannelProperties c in m_Channels)
            {
                c.SetDirty();
                c.Sensor.IsDirty = true;
                c.SensorType.IsDirty = true;
            }

            bool res = this.DownloadChanges(logger, ref Steps, useSeperateThread);

            //Calculates all steps
            Steps = 17 + (m_Channels.Count);

            return res;
        }

        /// <summary>
        /// Upload Determinating information from the logger
        /// This is the name and type of the logger - native to the serial
        /// port so can be upload before initialisation
        /// </summary>
        /// <param name="logger"></param>
        public void UploadLoggerInfo(XiLogLogger logger)
        {
            logger.CheckConnected();

            //get the logger info
            this.GetLoggerInfo(logger);
            this.SetLoggerInfo(m_LoggerInfo);

            if (m_LoggerInfo != null)
            {
                // The type name is taken from the description text, and LoadType then rebuilds the
                // channel and board lists.
                LoggerTypeName = m_LoggerInfo.LoggerDescription;
                LoadType();

                if (String.Compare(this.Name, XiLogRes.GetResourceString("srUnknown")) == 0)
                    this.Name = m_LoggerInfo.LoggerDescription;
            }
        }
        public void Upload(XiLogLogger logger, bool loadChannels)
        {
            int UploadSteps = 0;
            this.Upload(logger, loadChannels, ref UploadSteps, false);
        }

        public void Upload(XiLogLogger a_objLogger, bool a_blnLoadChannels, ref int a_intUploadSteps)
        {
            this.Upload(a_objLogger, a_blnLoadChannels, ref a_intUploadSteps, true);
        }

        private void Upload(XiLogLogger a_objLogger, bool a_blnLoadChannels, ref int a_intUploadSteps, bool a_blnUseThread)
        {
            m_objLogger = a_objLogger;
            m_blnLoadChannels = a_blnLoadChannels;

            //work out how many steps to do
            a_intUploadSteps = 12;

            if (a_objLogger.IsSerial)
            {
                this.GetLoggerInfo(a_objLogger);
                LoggerType type = new LoggerType(m_LoggerInfo.LoggerDescription);

                // Twelve base steps plus one per channel the device reports, read over serial
                // before the thread starts; otherwise four more are assumed.
                a_intUploadSteps += type.NumberAnalogueChannels + type.NumberDigitalChannels;
            }
            else
            {
                a_intUploadSteps += 4; //get the info identified somehow
            }

            if (a_blnUseThread)
            {
                // start the loader thread
                Thread t = new Thread(new ThreadStart(UploadThread));
                // The upload thread runs at the highest priority.
                t.Priority = ThreadPriority.Highest;
                t.Start();
            }
            else
                UploadThread(false);
        }

        private void UploadThread()
        {
            UploadThread(true);
        }

        /// <summary>
        /// Threaded call to perfom the upload. 
        /// This updates each property sequentually and atomically
        /// </summary>
        private void UploadThread(bool bDisconnect)
        {
            // m_Loading stays true for the whole upload so property setters raise no
            // evtPropertyChanged while values arrive from the device.
            m_Loading = true;

            //we need the ci numbers in the doubles
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            
            try
            {
                // Device replies are parsed with en-GB number and date rules whatever the user's
                // locale, so decimals such as battery levels read the same on every machine; the
                // caller's culture is put back in the finally block.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");

                Thread.Sleep(2000);

                this.Step(GetResourceString("srConnecting"));

                if (!m_objLogger.Connect())
                    throw new Exception(XiLogRes.GetResourceString("srFailedToConnect"));

                //set the phone number
                m_objLogger.LoggerPhoneNumber = this.PhoneNumber;

                // Init(true) rebuilds the channel and board lists from the current logger type and
                // clears every dirty flag, so anything edited but not yet downloaded is lost once
                // an upload starts.
                this.Init(true);   //this clears the channels
                
                //get the logger information
                if (!this.Cancel)
                {
                    this.Step(GetResourceString("srConnected"));

                    // UploadLoggerInfo can change the logger type from the device description and
                    // rebuild the channels, so it must run before any channel is read.
                    this.UploadLoggerInfo(m_objLogger);
                    this.GetLoggerName(m_objLogger);
                }

                if (!this.Cancel)
                {
                    this.Step(String.Format("{0} : {1}", GetResourceString("srName"), m_Name));

                    this.GetLoggerNotes(m_objLogger);
                    this.Step(String.Format("{0} : {1}", GetResourceString("srNotes"), m_Notes));
                }

                //do a handfull of uploads for desktop settings
                if (!this.Cancel)
                {
                    m_HN1 = m_objLogger.GetHostNumber(1);

                    this.Step(String.Format("{0} : {1}", GetResourceString("srHostNumber"), m_HN1));
                }

                if (!this.Cancel)
                {
                    m_bCommissioning = m_objLogger.GetCommissioningMode();
                }

                //do this without the STEP
                if (!this.Cancel)
                {
                    m_AlarmStandby = m_objLogger.GetAlarmStandby();
                }

                if (!this.Cancel)
                {
                    this.Step(GetResourceString("srPhoneNumbers"));

                    m_AN1 = m_objLogger.GetAlarmPhoneNumber(1);
                    m_AN2 = m_objLogger.GetAlarmPhoneNumber(2);
                }

                if (!this.Cancel)
                {
                    this.Step(GetResourceString("srStandby"));

                    if (m_Standby == null)
                        m_Standby = m_objLogger.GetStandby();
                    else
                    {
                        // Copies into the existing object so references held by callers stay
                        // valid.
                        StartEndDaysArgs args = m_objLogger.GetStandby();
                        this.m_Standby.Copy(args);
                    }
                }

                if (!this.Cancel)
                {

                    //upload the Clock
                    this.Step(GetResourceString("srUploadClock"));
                    this.Clock.Upload(m_objLogger);
                }

                if (!this.Cancel)
                {
                    DateTime now = DateTime.Now;

                    this.Step(GetResourceString("srMessageDetails"));

                    //get message info
                    TimeSpan ts = new TimeSpan();
                    bool blnOn = false;

                    m_objLogger.GetMessageTransmitTime(out ts, out blnOn);
                    // Only hour and minute come from the device; the date part is today's date and
                    // has no meaning beyond holding the time.
                    m_dtMTT = new DateTime(now.Year, now.Month, now.Day, ts.Hours, ts.Minutes, 0, 0);
                    m_bMTT = blnOn;
                    m_objLogger.GetMessageReceiveTime(out ts, out blnOn);
                    m_dtMRT = new DateTime(now.Year, now.Month, now.Day, ts.Hours, ts.Minutes, 0, 0);
                    m_bMRT = blnOn;
                }

                if (!this.Cancel)
                {
                    this.Step(GetResourceString("srEventDetails"));
                    if (m_EventWindow == null)
                        m_EventWindow = m_objLogger.GetEventWindow();
                    else
                        m_EventWindow.Copy(m_objLogger.GetEventWindow());
                }

                //get the chnnels that we've installed
                if (!this.Cancel)
                    this.GetChannels(m_objLogger, m_blnLoadChannels);

                if (!this.Cancel)
                {
                    this.Step(GetResourceString("srGetSignalStrength"));
                    m_SignalStrength = m_objLogger.GetSignalStrength();

                    this.ClearDirtyFlags();
                }
            }
            catch (Exception ex)
            {
                // Without an evtFailed handler the exception is dropped, unlike
                // DownloadChangesThread, which rethrows it; evtUploadComplete still fires either
                // way.
                if (this.evtFailed != null)
                    this.evtFailed(ex);
            }
            finally
            {
                //Fire off and end of upload event
                if (this.evtUploadComplete != null)
                    this.evtUploadComplete();

                // Only the threaded path disconnects; the synchronous Upload(logger, loadChannels)
                // leaves the connection open for the caller.
                if (bDisconnect)
                {
                    this.Step(GetResourceString("srFinishing"));

                    m_objLogger.Disconnect();
                }

                m_Loading = false;
                // Cancel is cleared after every upload, so a cancel request only affects the run
                // that is in progress.
                this.Cancel = false;

                Cursor.Current = Cursors.Default;

                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Only upload the data in each of the channels
        /// </summary>
        /// <param name="logger"></param>
        public void UploadChannels(XiLogLogger logger)
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");

                this.GetChannels(logger, true);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        private void GetChannels(XiLogLogger logger, bool upload)
        {
            foreach (ChannelProperties chan in this.Channels)
            {
                this.Step(GetResourceString("srGettingDataFor") + chan.Text);
                chan.Upload(logger);
            }
        }

        #endregion

        public void LoadType(string type, bool ResetAll)
        {
            LoggerType t = new LoggerType(type);
            this.LoadType(t, ResetAll);

        }

        public void LoadType(LoggerType t, bool ResetAll)
        {

            // An unknown or missing current type always forces a full reset, so the first type
            // load can never be rejected as a mismatch.
            if (this.m_LoggerType == null || this.m_LoggerType.XiLogType == LoggerType.LoggerTypeEnum.Unknown)
            {
                ResetAll = true;
            }
            else if (this.m_LoggerType.XiLogType != t.XiLogType && !ResetAll)
            {
                //only allow different types if we have specifieed reset all
                string strMsg = string.Format(GetResourceString("srErrLoggerType"),
                    this.m_LoggerType.Name,
                    t.Name);

                // evtFailed gets null rather than the exception, so handlers must cope with a null
                // argument.
                if (this.evtFailed != null)
                    this.evtFailed(null);

                throw new Exception(strMsg);
            }

            if (ResetAll)
            {
                // Init(true) runs LoadType with the old type before the new type is assigned, so
                // LoadType is called a second time to build channels for the new one.
                Init(true);
                this.m_LoggerType = t;
                this.LoadType();
            }
        }

        /// <summary>
        /// Reset all the channels and create the right number of boards and channels
        /// </summary>
        private void LoadType()
        {
            if (this.m_LoggerType == null)
                return;

            // A logger with no name gets the resource "unknown" name; UploadLoggerInfo looks for
            // this exact text to replace it with the device description.
            if (this.Name.Length == 0)
                this.Name = XiLogRes.GetResourceString("srUnknown");

            m_Channels = new ArrayList();
            m_Boards = new ArrayList();

            int i = 0;

            //do digitals first
            i = this.m_LoggerType.NumberDigitalChannels;
            m_DigitalChannels = new DigitalChannelProperties[i];
            for (int j = 0; j < i; j++)
            {
                BoardProperties board = this.GetBoard(j + 1);
                if (board != null)
                {
                    m_DigitalChannels[j] = new DigitalChannelProperties(this, board);
                    m_DigitalChannels[j].LoggingFunction = (LoggingFunctionEnum)1;
                    m_Channels.Add(m_DigitalChannels[j]);
                    board.Add(m_DigitalChannels[j]);
                }
            }

            //Do Analogues next
            i = this.m_LoggerType.NumberAnalogueChannels;
            m_AnalogueChannels = new AnalogueChannelProperties[i];
            for (int j = 0; j < i; j++)
            {
                BoardProperties board = this.GetBoard(j + 1);
                if (board != null)
                {
                    m_AnalogueChannels[j] = new AnalogueChannelProperties(this, board);
                    m_AnalogueChannels[j].LoggingFunction = (LoggingFunctionEnum)2;
                    m_Channels.Add(m_AnalogueChannels[j]);
                    board.Add(m_AnalogueChannels[j]);
                }
            }
        }

        /// <summary>
        /// Get the logger board that represents the next 
        /// channel ready for configuration
        /// </summary>
        /// <returns>A new or unqueued BoardProperties instance</returns>
        private BoardProperties GetBoard(int board)
        {
            BoardProperties.BoardType b;

            try
            {
                // The board number has to match a BoardType enum value; a number with no matching
                // member turns into the "wrong board type" exception.
                b = (BoardProperties.BoardType)Enum.Parse(typeof(BoardProperties.BoardType), board.ToString());
            }
            catch
            {
                throw new Exception(XiLogRes.GetResourceString("srWrongBoardType") + board.ToString());
            }


            // Returns an existing board with that type, so digital and analogue channels with the
            // same index end up on one board.
            foreach (BoardProperties dt in this.Boards)
            {
                if (dt.Board == b)
                    return dt;
            }

            BoardProperties data = new BoardProperties(b);
            this.Boards.Add(data);
            return data;
        }

        /// <summary>
        /// Get the loggers name
        /// </summary>
        /// <param name="logger"></param>
        public void GetLoggerName(XiLogLogger logger)
        {
            m_Name = logger.GetLoggerName();
        }

        public void GetLoggerNotes(XiLogLogger logger)
        {
            //call method on logger
            this.m_Notes = logger.GetLoggerNotes();
        }

        /// <summary>
        /// Get information about the logger
        /// </summary>
        /// <param name="logger"></param>
        public void GetLoggerInfo(XiLogLogger logger)
        {
            //call method on logger
            m_LoggerInfo = logger.GetLoggerInformation();
        }

        public void SetLoggerInfo(LoggerInformationResponseEventArgs args)
        {
            //set the logger type from the description
            LoggerType t = new LoggerType(args.LoggerDescription);
            // The type is replaced only when the kind differs, which keeps the existing instance
            // and its channels for a matching type.
            if (t.XiLogType != this.LoggerType.XiLogType)
                this.LoggerType = t;

            m_LoggerInfo = args;
            m_SWVersion.Version = m_LoggerInfo.SoftwareVersion;
        }

        /// <summary>
        /// Get the original logger string for further analysis
        /// </summary>
        /// <returns></returns>
        public string LoggerInfo()
        {
            return m_LoggerInfo.ToString();
        }

        /// <summary>
        /// Get the current values off a another datalogger
        /// </summary>
        /// <param name="logger"></param>
        public void GetCurrentValues(XiLogLogger logger)
        {
            foreach (BoardProperties dt in this.Boards)
            {
                dt.GetCurrentValues(logger);
                // Name ends up as the name of the last board in the list.
                this.Name = dt.Name;
            }
        }


        /// <summary>
        /// Get the current values off a another datalogger
        /// </summary>
        /// <param name="logger"></param>
        public void GetFlowTotal(XiLogLogger logger)
        {
            foreach (BoardProperties dt in this.Boards)
            {
                dt.GetFlowTotal(logger);
            }
        }

        /// <summary>
        /// Get the current Clock settings from the device
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public XiLogClock GetClockValues(XiLogLogger logger)
        {
            this.Clock.Upload(logger);
            return this.Clock;
        }

        #region Request Data Report
        /// <summary>
        /// Send SMS with "XiLog Request Data Report" command(s)
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="dates"></param>
        /// <param name="channels"></param>
        /// <returns>number of SMSs sent</returns> 
        public int SendRDR(XiLogLogger logger, DateTime[] dates, ChannelProperties[] channels)
        {
            int intSmsSent = 0;

            try
            {
                // An empty date list returns 0 without connecting; otherwise the finally block
                // disconnects even after an early throw.
                if (dates.Length == 0)
                    return 0;

                if (!logger.Connect())
                {
                    throw new Exception(XiLogRes.GetResourceString("srFailedToConnect"));
                }

                // The SMS limit uses the first and last dates as a span, so dates must be in
                // ascending order or the count comes out wrong.
                DateTime dateFrom = dates[0];
                DateTime dateTo = dates[dates.Length - 1];

                if (GetTotalReportSMS(dateFrom, dateTo, channels) > MaxRequestDataReportSMS)
                {
                    throw new Exception(String.Format(GetResourceString("srMaxSMS"), MaxRequestDataReportSMS));
                }

                foreach (DateTime date in dates)
                {
                    foreach (ChannelProperties channel in channels)
                    {
                        if (channel.ChannelType == ChannelProperties.ChannelTypeEnum.Analogue)
                            logger.GetRDRP(channel.Board, date);
                        else
                            logger.GetRDRF(channel.Board, date);

                        intSmsSent++;
                    }
                }

                return intSmsSent;
            }
            finally
            {
                logger.Disconnect();
            }
        }

        #endregion

        public string GetStandby()
        {
            if (this.Standby != null)
                return this.Standby.ToString();

            return "";
        }

        public void SetStandby(string settings)
        {
            if (this.Standby != null)
                this.Standby.Parse(settings);
        }

        public string GetEventWindow()
        {
            if (this.EventWindow != null)
                return this.EventWindow.ToString();

            return "";
        }

        public void SetEventWindow(string settings)
        {
            if (this.EventWindow != null)
                this.EventWindow.Parse(settings);
        }

        #region Validaiton


        /// <summary>
        /// Throw an exception if the data required for configuration
        /// is not correct
        /// </summary>
        public void Validate()
        {
            string strValidation = "";

            // A missing or bad name throws at once, before any other errors are gathered.
            this.ValidateName(true);

            // Line breaks and tabs are removed from the notes in place, so they are changed even
            // when validation then throws.
            m_Notes = m_Notes.Replace("\r", "");
            m_Notes = m_Notes.Replace("\n", "");
            m_Notes = m_Notes.Replace("\t", "");

            //Validate the configuration is correct
            if (this.HostNumber1.Length > 0 && !IsPhoneNumber(this.HostNumber1))
            {
                strValidation += string.Format(GetResourceString("srErrPhoneNumberHost"), this.HostNumber1);
                strValidation += "\r\n";
            }

            if (this.Standby.Start > this.Standby.End)
            {
                strValidation += string.Format(GetResourceString("srErrStandby"),
                    this.Standby.Start.ToShortTimeString(), this.Standby.End.ToShortTimeString());
                strValidation += "\r\n";
            }

            // Alarm standby must be 0 to 1440 minutes, which is at most one day.
            if (this.m_AlarmStandby < 0 || this.m_AlarmStandby > 1440)
            {
                strValidation += string.Format(GetResourceString("srErrAlarmStandby"), this.m_AlarmStandby);
                strValidation += "\r\n";
            }

            if (this.HostNumber1.Length == 0)
            {
                if (this.FlagMRT || this.FlagMTT)
                {
                    strValidation += GetResourceString("srNoHostPhoneNumber");
                    strValidation += "\r\n";
                }
            }

            foreach (ChannelProperties channel in this.Channels)
            {
                string strErrors = "";
                if (!channel.Validate(ref strErrors))
                {
                    strValidation += strErrors;
                    strValidation += "\r\n";
                }
            }

            // All remaining errors are joined into one exception, one per line.
            if (strValidation.Length > 0)
                throw new Exception(GetResourceString("srErrValidation") + "\r\n\r\n" + strValidation);
        }

        /// <summary>
        /// Do validation of the name of the logger
        /// </summary>
        /// <param name="bThrowExcpetion">Throw an exception to provide the client with feedback</param>
        /// <returns>Resource test for fail</returns>
        private bool ValidateName(bool bThrowExcpetion)
        {
            //Name of the device must be set
            if (this.Name.Length == 0)
            {
                if (bThrowExcpetion)
                    throw new Exception(XiLogRes.GetResourceString("srErrNameRequired"));
                return false;
            }

            //Check the name of the logger is acceptable
            if (!Logger.IsValidSiteName(this.Name))
            {
                if (bThrowExcpetion)
                    throw new Exception(string.Format(XiLogRes.GetResourceString("srErrName"), this.Name));
                return false;
            }

            return true;
        }


        #endregion

        #region General Axilliary methods

        public static string GetResourceString(string id)
        {
            return XiLogLogger.GetResourceString(id);
        }

        #region Numerical Validation methods of strings
        /// <summary>
        /// Determine if the character passed is
        /// a number
        /// </summary>
        /// <param name="c">char to test</param>
        /// <returns>bool</returns>
        public static bool IsNumeric(char c)
        {
            try
            {
                //Backspace
                if (c == (char)8) return true;
                //period
                if (c == 46) return true;
                //minus
                if (c == 45) return true;
                //plus
                if (c == 43) return true;

                //raise exception if fail
                if (c >= '0' && c <= '9')
                    return true;

                // Reached only for chars other than ASCII digits; int.Parse accepts other Unicode
                // decimal digits as well.
                int.Parse(String.Format("{0}", c));
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Calculate the total number of SMS in the class
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        public static int GetTotalReportSMS(DateTime from, DateTime to, ChannelProperties[] channels)
        {
            // Counts both end days: from the 1st to the 3rd with 2 channels gives (2+1)*2 = 6 SMS,
            // exactly the MaxRequestDataReportSMS limit. Partial days are truncated first.
            int days = (int)to.Subtract(from).TotalDays + 1;
            int chans = channels.Length;
            return days * chans;
        }

        /// <summary>
        /// Determine if the phone number is intiated with a +
        /// or an integer
        /// </summary>
        /// <param name="c">Phone number character</param>
        /// <returns>bool</returns>
        public static bool IsPhoneNumber(char c)
        {
            if (c == '+')
                return true;

            if (c == '-')
                return false;

            return IsNumeric(c);
        }

        /// <summary>
        /// Check that phone number is valid
        /// </summary>
        /// <param name="phoneNumber">Phone number, optionally with a leading +</param>
        /// <returns>True if the phone number is valid</returns>
        public static bool IsPhoneNumber(string phoneNumber)
        {
            // phoneNumber must not be empty or this throws. A leading '+' is skipped before the
            // digit check.
            int Start = (phoneNumber[0] == '+') ? 1 : 0;

            //Check that all the remaining numbers are valid
            for (int i = Start; i < phoneNumber.Length; i++)
            {
                // IsNumeric also lets through '.', '-', '+' and backspace; long.Parse then rejects
                // most of these, and a number parsing to zero is invalid, so "000" fails.
                if (!IsNumeric(phoneNumber[i]))
                {
                    return false;
                }
            }

            try
            {
                if (long.Parse(phoneNumber.Substring(Start)) != 0)
                    return true;
            }
            catch
            {
                //do nothing
            }

            return false;
        }

        #endregion
        #endregion

        #region XML functionality
        /// <summary>
        /// Copies all the settings from one properties object to another
        /// </summary>
        /// <param name="rhs"></param>
        public void Copy(XiLogProperties rhs)
        {
            m_Name = rhs.Name;
            m_Notes = rhs.Notes;
            m_PhoneNumber = rhs.PhoneNumber;

            m_bCommissioning = rhs.Commissioning;
            // Standby and EventWindow are shared by reference with rhs, so later edits on either
            // object show up on both.
            m_Standby = rhs.Standby;
            m_AlarmStandby = rhs.AlarmStandby;
            m_AN1 = rhs.AlarmNumber1;
            m_AN2 = rhs.AlarmNumber2;

            m_bMRT = rhs.m_bMRT;
            m_bMTT = rhs.m_bMTT;
            m_dtMRT = rhs.m_dtMRT;
            m_dtMTT = rhs.m_dtMTT;

            m_EventWindow = rhs.EventWindow;

            m_HN1 = rhs.m_HN1;
            m_HostName = rhs.m_HostName;

            // Builds a fresh LoggerType from rhs's type kind; channels are not rebuilt or copied.
            m_LoggerType = new LoggerType(rhs.m_LoggerType.XiLogType);

            this.SerialNumber = rhs.SerialNumber;
            this.SoftwareVersion.Version = rhs.SoftwareVersion.Version;
        }

        /// <summary>
        /// Load information from the XML element specified
        /// </summary>
        /// <param name="e"></param>
        /// <param name="doc"></param>
        public void LoadXml(XmlElement e, XmlDocument doc)
        {
            bool blnHold = m_Loading;
            // The previous m_Loading value is restored afterwards, so nested loads during an
            // upload keep it set.
            m_Loading = true;

            try
            {
                XmlHelper xml = new XmlHelper(doc);

                #region Logger info
                this.HostNumber1 = xml.GetItemString(e, "HN1");
                this.SetStandby(xml.GetItemString(e, "StandBy"));

                double ver = xml.GetItemDouble(e, "SoftwareVersion");
                this.SoftwareVersion.Version = ver;

                this.HardwareVersion = xml.GetItemDouble(e, "HardwareVersion");
                this.PressureRating = xml.GetItemDouble(e, "PressureRating");

                #endregion

                #region Misc
                this.Commissioning = xml.GetItemBool(e, "Commissioning");

                this.FlagMTT = xml.GetItemBool(e, "MTT");
                this.TimeMTT = xml.GetItemDateTime(e, "MTTTime");
                this.FlagMRT = xml.GetItemBool(e, "MRT");
                this.TimeMRT = xml.GetItemDateTime(e, "MRTTime");

                this.SetEventWindow(xml.GetItemString(e, "EventWindow"));
                #endregion

                #region Alarms
                this.AlarmStandby = xml.GetItemInt(e, "AlarmStandby");
                this.AlarmNumber1 = xml.GetItemString(e, "AN1");
                this.AlarmNumber2 = xml.GetItemString(e, "AN2");
                #endregion

                // Values read from XML count as saved state, so none of them is left marked for
                // download.
                this.ClearDirtyFlags();
            }
            finally
            {
                m_Loading = blnHold;
            }
        }

        /// <summary>
        /// Save the logger settings to the XML element specified
        /// </summary>
        /// <param name="e"></param>
        /// <param name="doc"></param>
        public void SaveXml(XmlElement e, XmlDocument doc)
        {
            XmlHelper xml = new XmlHelper(doc);

            #region LoggerInfo
            xml.SaveItem(e, "HN1", this.HostNumber1);
            xml.SaveItem(e, "StandBy", this.GetStandby());

            xml.SaveItem(e, "SoftwareVersion", this.SoftwareVersion.ToString());
            xml.SaveItem(e, "HardwareVersion", this.HardwareVersion);
            xml.SaveItem(e, "PressureRating", this.PressureRating);
            #endregion

            #region Misc
            xml.SaveItem(e, "Commissioning", this.Commissioning);
            xml.SaveItem(e, "MTT", this.FlagMTT);
            xml.SaveItem(e, "MTTTime", this.TimeMTT);
            xml.SaveItem(e, "MRT", this.FlagMRT);
            xml.SaveItem(e, "MRTTime", this.TimeMRT);
            xml.SaveItem(e, "EventWindow", this.GetEventWindow());
            #endregion

            #region Alarms
            xml.SaveItem(e, "AlarmStandby", this.AlarmStandby);
            xml.SaveItem(e, "AN1", this.AlarmNumber1);
            xml.SaveItem(e, "AN2", this.AlarmNumber2);
            #endregion
        }

        #endregion

        /// <summary>
        /// Generates human readable text for the XiLog configuration
        /// </summary>
        /// <param name="arData"></param>
        public void GetValues(ArrayList arData)
        {
            arData.Add(XiLogRes.GetResourceString("srXiLogLogger"));
            arData.Add(LoggerTypeName);

            arData.Add(XiLogRes.GetResourceString("srHostNumber"));
            arData.Add(HostNumber1);

            arData.Add(XiLogRes.GetResourceString("srStandby"));
            arData.Add(this.Standby.DisplayString());

            arData.Add(XiLogRes.GetResourceString("srSWVer"));
            arData.Add(SoftwareVersion.ToString());
            arData.Add(XiLogRes.GetResourceString("srHWVer"));
            arData.Add(HardwareVersion.ToString());
            arData.Add(XiLogRes.GetResourceString("srPressure"));
            arData.Add(PressureRating.ToString());

            arData.Add(XiLogRes.GetResourceString("srCommisioning"));
            if(this.Commissioning)
                arData.Add(XiLogRes.GetResourceString("srCommissioningModeOn"));
            else
                arData.Add(XiLogRes.GetResourceString("srCommissioningModeOff"));

            arData.Add(XiLogRes.GetResourceString("srMTT"));
            if(FlagMTT)
                arData.Add(XiLogRes.GetResourceString("srOn") + " " + TimeMTT.ToShortTimeString());
            else
                arData.Add(XiLogRes.GetResourceString("srOff") + " " + TimeMTT.ToShortTimeString());
            arData.Add(XiLogRes.GetResourceString("srMRT"));
            if (FlagMRT)
                arData.Add(XiLogRes.GetResourceString("srOn") + " " + TimeMRT.ToShortTimeString());
            else
                arData.Add(XiLogRes.GetResourceString("srOff") + " " + TimeMRT.ToShortTimeString());

            arData.Add(XiLogRes.GetResourceString("srEventDetails"));
            arData.Add(EventWindow.DisplayString());

            arData.Add(XiLogRes.GetResourceString("srAlarmStandby"));
            arData.Add(AlarmStandby.ToString() + " " + XiLogRes.GetResourceString("srMinutes"));
            arData.Add(XiLogRes.GetResourceString("srAlarmPhoneNumber") + " 1");
            arData.Add(AlarmNumber1);
            arData.Add(XiLogRes.GetResourceString("srAlarmPhoneNumber") + " 2");
            arData.Add(AlarmNumber2);
        }

        /// Raise a step event
        private void Step(string msg)
        {
            if (evtUploadStep != null)
                evtUploadStep(msg);
        }

        public void PropertyChanged(bool InternalChange)
        {
            // Listeners are never notified while m_Loading is true, which covers uploads,
            // downloads and XML loads.
            if (!m_Loading && evtPropertyChanged != null)
                evtPropertyChanged(InternalChange);
        }

        #region Enums

        /// <summary>
        /// Enum of all the flags that can be used with the Download typemethod
        /// </summary>
        public enum Flags
        {
            NAME,
            NOTES,
            HN1,
            COMMISSIONING,
            CLOCK,
            STANDBY,
            MTT,
            MRT,
            ALARM_STANDBY,
            AN1,
            AN2
        }
        #endregion
    }
}
