using System;

namespace Valmebex.Logger
{
	/// <summary>
	/// How the PC reaches a logger: a serial cable, or SMS text messages over the GSM network (also called GPRS),
	/// or the Internet.
	/// </summary>
	public enum CommsType
	{
		Serial = 0,
		/// <summary>Same link as Serial (the XiLog driver spells it this way).</summary>
		SERIAL = Serial,
		GSM = 1,
		/// <summary>Same link as GSM: the SMS service's modem.</summary>
		GPRS = GSM,
		Internet = 2
	}

	/// <summary>
	/// The replies a logger command waits for. Each reply is one bit. The text loggers' flags
	/// (TextLoggerCommandFlags) use the same values for the same replies, and a logger family's own flags take
	/// the bits from 0x10000 up, so all of them can be looked up in one response table.
	/// </summary>
	[Flags]
	public enum LoggerCommandFlags : ulong
	{
		/// <summary>No reply is awaited.</summary>
		None = 0x0,
		LoggerInformation = 0x1,
		LoggerDateTime = 0x8,
		SignalTest = 0x20,
		SignalTestResult = 0x40
	}

	/// <summary>
	/// The code a logger reports in an error reply (the number after the error prefix, "ERR:3").
	/// </summary>
	public enum LoggerResponseError
	{
		OK = 0,
		NoError = OK,
		/// <summary>The logger does not know the command.</summary>
		CommandNotSupported = 1,
		/// <summary>The master board could not reach the slave board; the command may be sent again.</summary>
		SlaveLoggerFault = 3
	}

	/// <summary>
	/// An address in a logger's EE memory. The addresses are each logger family's own (for the XiLog,
	/// XiLogEEMemoryLocations), converted to and from this type.
	/// </summary>
	public enum LoggerEEMemoryLocations : uint
	{
	}
}
