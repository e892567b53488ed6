using System;
using System.Globalization;
using System.Text;

namespace Valmebex.Logger.Text
{
    /// <summary>
    /// The commands every text logger knows. Each method gives the bare command text; the transmit prefix and the
    /// terminator are added when it is sent. Memory addresses and data go in hex, e.g. "EER=0021,2".
    /// </summary>
    public class TextLoggerCommandBuilder : LoggerCommandBuilder
    {
        public const string TC_LOGGER_INFORMATION = "LI";
        public const string TC_EE_READ = "EER";
        public const string TC_EE_WRITE = "EEW";
        public const string TC_RAM_READ = "RAMR";
        public const string TC_RAM_WRITE = "RAMW";
        public const string TC_DATE_TIME = "DT";
        public const string TC_COMMISSIONING_MODE = "CM";
        public const string TC_SIGNAL_TEST = "SIGTST";
        public const string TC_SIGNAL_TEST_RESULTS = "SIGRES";
        public const string TC_RESET = "RESET";

        public TextLoggerCommandBuilder(Logger objLogger) : base(objLogger) { }

        /// <summary>"EER=0021,2": read 2 bytes of EE memory at 0x21.</summary>
        public virtual string QueryEEMemoryCommand(LoggerEEMemoryLocations eAddress, int iDataLength)
        {
            return string.Format("{0}={1:X4},{2}", TC_EE_READ, (uint)eAddress, iDataLength);
        }

        /// <summary>"EEW=0021,2,8103": write the bytes; the logger answers with the EE read-back.</summary>
        public virtual string SetEEMemoryCommand(LoggerEEMemoryLocations eAddress, int iDataLength, byte[] arData)
        {
            return string.Format("{0}={1:X4},{2},{3}", TC_EE_WRITE, (uint)eAddress, iDataLength, ArrayToHexString(arData));
        }

        /// <summary>"RAMR=2,01A4,60": read 60 bytes at 0x1A4 of RAM page 2.</summary>
        public virtual string QueryRAMMemoryCommand(uint iAddress, int iDataLength, int iRAMPage)
        {
            return string.Format("{0}={1},{2:X4},{3}", TC_RAM_READ, iRAMPage, iAddress, iDataLength);
        }

        /// <summary>"RAMW=2,01A4,2,0A0B": write the bytes; the logger answers with the RAM read-back.</summary>
        public virtual string SetRAMMemoryCommand(uint iAddress, int iDataLength, int iRAMPage, byte[] arData)
        {
            return string.Format("{0}={1},{2:X4},{3},{4}", TC_RAM_WRITE, iRAMPage, iAddress, iDataLength, ArrayToHexString(arData));
        }

        public virtual string ResetCommand()
        {
            return TC_RESET;
        }

        public virtual string QueryLoggerInformationCommand()
        {
            return TC_LOGGER_INFORMATION;
        }

        public virtual string QueryLoggerDateTimeCommand()
        {
            return TC_DATE_TIME;
        }

        /// <summary>"DT=05/03/24 14:30:00".</summary>
        public virtual string SetDateCommand(DateTime dtDateTime)
        {
            return string.Format("{0}={1}", TC_DATE_TIME, TextLoggerParameter(dtDateTime, LoggerDateTimeResponseEventArgs.DATE_TIME_FORMAT));
        }

        public virtual string QueryCommissioningModeCommand()
        {
            return TC_COMMISSIONING_MODE;
        }

        /// <summary>"CM=1" on, "CM=0" off.</summary>
        public virtual string SetCommissioningModeCommand(bool bActive)
        {
            return string.Format("{0}={1}", TC_COMMISSIONING_MODE, bActive ? 1 : 0);
        }

        public virtual string GetQuerySignalTestResultsCommand()
        {
            return TC_SIGNAL_TEST_RESULTS;
        }

        /// <summary>"SIGTST=30,10,6": initial delay and sample interval in whole seconds, number of samples.</summary>
        public virtual string GetSignalTestCommand(TimeSpan tsInitialDelay, TimeSpan tsSampleInterval, int iMaxSamples)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}={1},{2},{3}", TC_SIGNAL_TEST, (int)tsInitialDelay.TotalSeconds, (int)tsSampleInterval.TotalSeconds, iMaxSamples);
        }

        /// <summary>A date or time in the logger's form, whatever the PC's culture ("dd/MM/yy" keeps its '/').</summary>
        public string TextLoggerParameter(DateTime dtValue, string strFormat)
        {
            return dtValue.ToString(strFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>Two upper-case hex digits per byte: { 0x81, 0x03 } gives "8103".</summary>
        public static string ArrayToHexString(byte[] arData)
        {
            StringBuilder objHex = new StringBuilder();
            if (arData != null)
            {
                foreach (byte b in arData)
                {
                    objHex.Append(b.ToString("X2"));
                }
            }
            return objHex.ToString();
        }
    }
}
