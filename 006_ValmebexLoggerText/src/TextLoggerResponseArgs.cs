/*
 * Turns the split fields of a text logger reply into typed values, with one event-args class per
 * kind of reply and handler delegates for seven of them. Each class implements
 * ILoggerResponseEventArgs explicitly. ParseResponse casts the incoming args to
 * TextLoggerResponseEventArgs, reads its Parameters array and fills the class's own fields; where
 * the reply does not have the expected count or form, it throws TextLoggerException quoting
 * SiteDesc and the raw TextResponse. Clear puts the fields back to their defaults, so an instance
 * can take another reply.
 */
using System;
using System.Globalization;

namespace Valmebex.Logger.Text
{
    #region Handlers
    /// <summary>
    /// There are seven handlers for eight reply classes: CommissioningModeResponseReceivedHandler
    /// carries BooleanResponseEventArgs, and StringResponseEventArgs has no handler here.
    /// </summary>
    public delegate void SleepReceivedHandler(object sender, SleepResponseEventArgs e);
    public delegate void SignalTestResultsResponseReceivedHandler(object sender, SignalTestResultsResponseEventArgs e);
    public delegate void SignalTestResponseReceivedHandler(object sender, SignalTestResponseEventArgs e);
    public delegate void LoggerDateTimeResponseReceivedHandler(object sender, LoggerDateTimeResponseEventArgs e);
    public delegate void MemReadResponseReceivedHandler(object sender, MemReadResponseEventArgs e);
    public delegate void LoggerInformationResponseReceivedHandler(object sender, LoggerInformationResponseEventArgs e);
    public delegate void CommissioningModeResponseReceivedHandler(object sender, BooleanResponseEventArgs e);
    #endregion

    /// <summary>
    /// Logger information: "!LI="XiLog 4",3.9,2.0,10,"04123456"" gives the model, the software and hardware
    /// versions, the pressure rating (bar) and the serial number.
    /// </summary>
    public class LoggerInformationResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private string m_strLoggerDescription = "";
        private double m_dSoftwareVersion;
        private double m_dHardwareVersion;
        private double m_dPressureRating;
        private string m_strSerialNumber = "";

        /// <summary>
        /// The parameterless constructor passes null to the base, and the other passes an existing
        /// reply on; every class below follows this pair.
        /// </summary>
        public LoggerInformationResponseEventArgs() : base(null) { }
        public LoggerInformationResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        public string LoggerDescription { get { return m_strLoggerDescription; } set { m_strLoggerDescription = value; } }
        public double SoftwareVersion { get { return m_dSoftwareVersion; } set { m_dSoftwareVersion = value; } }
        public double HardwareVersion { get { return m_dHardwareVersion; } set { m_dHardwareVersion = value; } }
        public double PressureRating { get { return m_dPressureRating; } set { m_dPressureRating = value; } }
        public string SerialNumber { get { return m_strSerialNumber; } set { m_strSerialNumber = value; } }

        public override string ToString()
        {
            // Returns the raw reply text, not the parsed fields.
            return TextResponse;
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
            // At least five fields are needed; any field beyond the fifth is ignored. Fewer than
            // five throw before any field changes.
            if (arParameters.Length < 5)
            {
                throw new TextLoggerException(SiteDesc, "Incorrect logger information", TextResponse);
            }
            m_strLoggerDescription = arParameters[0];
            // Because the description is set first, a throw from one of these parses leaves the
            // earlier values already assigned.
            m_dSoftwareVersion = TextLogger.EnglishDoubleParse(arParameters[1], true);
            m_dHardwareVersion = TextLogger.EnglishDoubleParse(arParameters[2], true);
            m_dPressureRating = TextLogger.EnglishDoubleParse(arParameters[3], true);
            m_strSerialNumber = arParameters[4];
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            m_strLoggerDescription = "";
            m_dSoftwareVersion = 0;
            m_dHardwareVersion = 0;
            m_dPressureRating = 0;
            m_strSerialNumber = "";
        }
    }

    /// <summary>
    /// The logger's clock: "!DT=dd/MM/yy HH:mm:ss".
    /// </summary>
    public class LoggerDateTimeResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        public const string DATE_TIME_FORMAT = "dd/MM/yy HH:mm:ss";
        private DateTime m_dtLoggerDateTime;

        public LoggerDateTimeResponseEventArgs() : base(null) { }
        public LoggerDateTimeResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        public DateTime LoggerDateTime
        {
            get { return m_dtLoggerDateTime; }
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
            // TryParseExact writes straight into the field, so a bad date leaves DateTime.MinValue
            // there before the throw. The invariant culture keeps '/' and ':' literal: "05/03/24
            // 14:30:00" gives 5 March 2024 14:30, with yy mapped through that culture's
            // two-digit-year window.
            if (arParameters.Length < 1 || !DateTime.TryParseExact(arParameters[0], DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out m_dtLoggerDateTime))
            {
                throw new TextLoggerException(SiteDesc, "Incorrect logger date and time", TextResponse);
            }
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            // DateTime.MinValue stands for no reading, which is the same value a failed parse
            // leaves.
            m_dtLoggerDateTime = DateTime.MinValue;
        }
    }

    /// <summary>
    /// An on/off setting: "!CM=1" (1 on, 0 off).
    /// </summary>
    public class BooleanResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private bool m_bValue;

        public BooleanResponseEventArgs() : base(null) { }
        public BooleanResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        public bool Value
        {
            get { return m_bValue; }
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
            // Only exactly "0" or "1" is accepted; "true", "01" or " 1" throw, and the previous
            // value is kept.
            if (arParameters.Length < 1 || (arParameters[0] != "0" && arParameters[0] != "1"))
            {
                throw new TextLoggerException(SiteDesc, "Incorrect on/off value", TextResponse);
            }
            m_bValue = arParameters[0] == "1";
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            m_bValue = false;
        }
    }

    /// <summary>
    /// A text setting: "!NAME="Reservoir 3"" gives "Reservoir 3"; several fields are joined with commas.
    /// </summary>
    public class StringResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private string m_strValue = "";

        public StringResponseEventArgs() : base(null) { }
        public StringResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        public string Value
        {
            get { return m_strValue; }
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            // There is no count check. Empty Parameters give "" and never throw, while fields are
            // joined back with commas: {"A", "B"} gives "A,B". Parameters must not be null, or
            // string.Join throws.
            m_strValue = string.Join(",", ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters);
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            m_strValue = "";
        }
    }

    /// <summary>
    /// Memory read back: "!EER=0021,8103" or "!RAMR=2,01A4,0A0B..." - the last field is the data in hex.
    /// </summary>
    public class MemReadResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private byte[] m_arBuffer = new byte[0];

        public MemReadResponseEventArgs() : base(null) { }
        public MemReadResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        public byte[] Buffer
        {
            get { return m_arBuffer; }
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
            // The data is always the last field, so EE replies (address, data) and RAM replies
            // (page, address, data) both parse. For example, "0021","8103" gives { 0x81, 0x03 }.
            string strHex = arParameters.Length > 0 ? arParameters[arParameters.Length - 1] : "";
            // At least two fields are required (something before the data) and an even number of
            // hex digits. An empty data field passes and gives an empty buffer.
            if (arParameters.Length < 2 || strHex.Length % 2 != 0)
            {
                throw new TextLoggerException(SiteDesc, "Incorrect memory read reply", TextResponse);
            }
            m_arBuffer = new byte[strHex.Length / 2];
            for (int i = 0; i < m_arBuffer.Length; i++)
            {
                // Two characters make each byte. A non-hex pair makes byte.Parse throw
                // FormatException, not TextLoggerException, after the new buffer has already
                // replaced the old one.
                m_arBuffer[i] = byte.Parse(strHex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
            }
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            // Set to an empty array, never null, so Buffer can be read after Clear.
            m_arBuffer = new byte[0];
        }
    }

    /// <summary>
    /// A signal test started: "!SIGTST=30,10,6" - initial delay and sample interval in seconds, number of samples.
    /// </summary>
    public class SignalTestResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private TimeSpan m_tsInitialDelay;
        private TimeSpan m_tsSampleInterval;
        private int m_iMaxSamples;

        public SignalTestResponseEventArgs() : base(null) { }
        public SignalTestResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        public TimeSpan InitialDelay { get { return m_tsInitialDelay; } }
        public TimeSpan SampleInterval { get { return m_tsSampleInterval; } }
        public int MaxSamples { get { return m_iMaxSamples; } }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
            if (arParameters.Length < 3)
            {
                throw new TextLoggerException(SiteDesc, "Incorrect signal test reply", TextResponse);
            }
            // This is the reverse of GetSignalTestCommand: "30","10","6" gives 00:00:30, 00:00:10
            // and 6. A non-integer field throws FormatException, and the fields before it keep
            // their new values.
            m_tsInitialDelay = TimeSpan.FromSeconds(int.Parse(arParameters[0], CultureInfo.InvariantCulture));
            m_tsSampleInterval = TimeSpan.FromSeconds(int.Parse(arParameters[1], CultureInfo.InvariantCulture));
            m_iMaxSamples = int.Parse(arParameters[2], CultureInfo.InvariantCulture);
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            m_tsInitialDelay = TimeSpan.Zero;
            m_tsSampleInterval = TimeSpan.Zero;
            m_iMaxSamples = 0;
        }
    }

    /// <summary>
    /// The result of the last signal test: "!SIGRES=62" - the average registered signal in %.
    /// </summary>
    public class SignalTestResultsResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private int m_iRegisteredAverage;

        public SignalTestResultsResponseEventArgs() : base(null) { }
        public SignalTestResultsResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        public int RegisteredAverage
        {
            get { return m_iRegisteredAverage; }
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            string[] arParameters = ((TextLoggerResponseEventArgs)objLoggerResponseEventArgs).Parameters;
            if (arParameters.Length < 1)
            {
                throw new TextLoggerException(SiteDesc, "Incorrect signal test result", TextResponse);
            }
            // "62" gives 62. The value is taken as sent, with no check against the 0-100 range.
            m_iRegisteredAverage = int.Parse(arParameters[0], CultureInfo.InvariantCulture);
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            m_iRegisteredAverage = 0;
        }
    }

    /// <summary>
    /// The logger says it is going to sleep: "!SLEEP". It carries no values.
    /// </summary>
    public class SleepResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        public SleepResponseEventArgs() : base(null) { }
        public SleepResponseEventArgs(TextLoggerResponseEventArgs obj) : base(obj) { }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            // There are no fields to read. It returns true for any text reply, and false for null
            // or any other kind of args.
            return objLoggerResponseEventArgs is TextLoggerResponseEventArgs;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            // the reply carries no values, so there is nothing to reset
        }
    }
}
