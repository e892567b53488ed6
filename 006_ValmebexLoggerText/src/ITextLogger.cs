using System;

namespace Valmebex.Logger.Text
{
    /// <summary>
    /// The framing of a text logger's protocol: what starts a command, a reply and an error reply, and the names
    /// of its EE memory locations.
    /// </summary>
    public interface ITextLogger
    {
        /// <summary>Put in front of every command (e.g. "#").</summary>
        string LoggerTransmitPrefix { get; }
        /// <summary>Every reply starts with it (e.g. "!").</summary>
        string LoggerResponsePrefix { get; }
        /// <summary>Followed by the error code in an error reply (e.g. "ERR:").</summary>
        string LoggerResponseErrorPrefix { get; }
        /// <summary>The name of an EE memory location, for the diagnostics.</summary>
        string GetEEDesc(LoggerEEMemoryLocations eEEMemoryLocation);
    }

    /// <summary>
    /// The replies of the text loggers. The values are those of the same replies in LoggerCommandFlags; they stay
    /// below 0x10000, where the logger families' own flags start.
    /// </summary>
    [Flags]
    public enum TextLoggerCommandFlags : ulong
    {
        LoggerInformation = LoggerCommandFlags.LoggerInformation,
        EERead = 0x2,
        RAMRead = 0x4,
        /// <summary>A RAM read: the reply is the RAM read reply.</summary>
        MemoryRead = RAMRead,
        LoggerDateTime = LoggerCommandFlags.LoggerDateTime,
        CommissioningMode = 0x10,
        SignalTest = LoggerCommandFlags.SignalTest,
        SignalTestResults = LoggerCommandFlags.SignalTestResult,
        Sleep = 0x80,
        SetTimeSynchronisation = 0x100
    }

    /// <summary>
    /// A kind of text logger reply, registered under a TextLoggerCommandFlags value (or a family's flag cast to it).
    /// </summary>
    public class TextLoggerResponse : LoggerResponse
    {
        /// <param name="strResponseKey">the logger's reply prefix and keyword, e.g. "!LI"</param>
        public TextLoggerResponse(string strResponseKey, TextLoggerCommandFlags eFlag, string strDescription, Type objArgsType)
            : base(strResponseKey, (ulong)eFlag, strDescription, objArgsType)
        {
        }
    }
}
