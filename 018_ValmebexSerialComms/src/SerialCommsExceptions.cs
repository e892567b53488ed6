using System;

namespace Valmebex.SerialComms{

	/// <summary>
	/// Base of the serial port errors
	/// </summary>
	public class SerialCommsException:Exception
		{
		public SerialCommsException(string strMessage):base(strMessage){}
		public SerialCommsException(string strMessage,Exception objInner):base(strMessage,objInner){}
		}

	/// <summary>
	/// The line reported a break condition (CE_BREAK)
	/// </summary>
	public class SCHardwareBreakException:SerialCommsException
		{
		public SCHardwareBreakException():base("The hardware detected a break condition."){}
		}

	/// <summary>
	/// A character-buffer overrun (CE_OVERRUN): the next character is lost
	/// </summary>
	public class SCCharacterBufferOverrunBreakException:SerialCommsException
		{
		public SCCharacterBufferOverrunBreakException():base("A character-buffer overrun has occurred. The next character is lost."){}
		}

	public class SCNotConnectedException:SerialCommsException
		{
		public SCNotConnectedException():base("The serial port is not connected."){}
		}

	/// <summary>
	/// Abort was called while a read was in progress
	/// </summary>
	public class SCUserCancelException:SerialCommsException
		{
		public SCUserCancelException():base("The serial port operation was cancelled."){}
		}

	/// <summary>
	/// No (matching) reply came within TimeoutPeriod, or a write did not complete in time
	/// </summary>
	public class SCTimeoutException:SerialCommsException
		{
		public SCTimeoutException():base("The serial port operation timed out."){}
		}
}
