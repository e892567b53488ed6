using System;
using System.Runtime.InteropServices;

namespace Valmebex.SerialComms{

	/// <summary>
	/// COMMTIMEOUTS: the read and write time-outs of a comm port, in milliseconds
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct COMMTIMEOUTS
		{
		public uint ReadIntervalTimeout;
		public uint ReadTotalTimeoutMultiplier;
		public uint ReadTotalTimeoutConstant;
		public uint WriteTotalTimeoutMultiplier;
		public uint WriteTotalTimeoutConstant;
		}

	/// <summary>
	/// COMSTAT: the state of a comm port as ClearCommError gives it
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct COMSTAT
		{
		public uint Flags;
		/// <summary>
		/// The number of bytes received and not yet read
		/// </summary>
		public uint InQue;
		/// <summary>
		/// The number of bytes not yet sent
		/// </summary>
		public uint OutQue;
		}

	public enum RTSFlowControl
		{
		Disable=0,
		Enable=1,
		Handshake=2,
		Toggle=3
		}

	public enum DTRFlowControl
		{
		Disable=0,
		Enable=1,
		Handshake=2
		}

	/// <summary>
	/// DCB: the line settings of a comm port. The Win32 bit field is reached through the bool properties.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DCB
		{
		public int DCBlength;
		public int BaudRate;
		public uint Flags;
		public ushort wReserved;
		public ushort XonLim;
		public ushort XoffLim;
		public byte ByteSize;
		public byte Parity;
		public byte StopBits;
		public byte XonChar;
		public byte XoffChar;
		public byte ErrorChar;
		public byte EofChar;
		public byte EvtChar;
		public ushort wReserved1;

		private uint GetFlags(int iFirstBit,int iCount)
			{
			return (Flags>>iFirstBit)&((1u<<iCount)-1);
			}

		private void SetFlags(int iFirstBit,int iCount,uint iValue)
			{
			uint iMask=((1u<<iCount)-1)<<iFirstBit;
			Flags=(Flags&~iMask)|((iValue<<iFirstBit)&iMask);
			}

		public bool BinaryMode{get{return GetFlags(0,1)!=0;}set{SetFlags(0,1,value?1u:0u);}}
		public bool ParityCheckingEnabled{get{return GetFlags(1,1)!=0;}set{SetFlags(1,1,value?1u:0u);}}
		public bool OutCTSFlowCheckingEnabled{get{return GetFlags(2,1)!=0;}set{SetFlags(2,1,value?1u:0u);}}
		public bool OutDSRFlowCheckingEnabled{get{return GetFlags(3,1)!=0;}set{SetFlags(3,1,value?1u:0u);}}
		public DTRFlowControl DTRControl{get{return (DTRFlowControl)GetFlags(4,2);}set{SetFlags(4,2,(uint)value);}}
		public bool DSRSensitivity{get{return GetFlags(6,1)!=0;}set{SetFlags(6,1,value?1u:0u);}}
		public bool TXContinueOnXoff{get{return GetFlags(7,1)!=0;}set{SetFlags(7,1,value?1u:0u);}}
		public bool OutXonXoffCheckingEnabled{get{return GetFlags(8,1)!=0;}set{SetFlags(8,1,value?1u:0u);}}
		public bool InXonXoffCheckingEnabled{get{return GetFlags(9,1)!=0;}set{SetFlags(9,1,value?1u:0u);}}
		public bool UseErrorChar{get{return GetFlags(10,1)!=0;}set{SetFlags(10,1,value?1u:0u);}}
		public bool DiscardNullBytes{get{return GetFlags(11,1)!=0;}set{SetFlags(11,1,value?1u:0u);}}
		public RTSFlowControl RTSControl{get{return (RTSFlowControl)GetFlags(12,2);}set{SetFlags(12,2,(uint)value);}}
		public bool AbortOnError{get{return GetFlags(14,1)!=0;}set{SetFlags(14,1,value?1u:0u);}}
		}

	/// <summary>
	/// The comm events of SetCommMask (EV_*)
	/// </summary>
	[Flags]
	public enum Events:uint
		{
		CharReceived=0x0001,
		TXQueueEmpty=0x0004
		}

	/// <summary>
	/// The actions of PurgeComm (PURGE_*)
	/// </summary>
	[Flags]
	public enum PurgeFunctionFlags:uint
		{
		TXAbort=0x0001,
		RXAbort=0x0002,
		TXClear=0x0004,
		RXClear=0x0008
		}

	/// <summary>
	/// The functions of EscapeCommFunction
	/// </summary>
	public enum EscapeFunctions:uint
		{
		SetDTR=5,
		ClearDTR=6
		}

	/// <summary>
	/// The modem lines GetCommModemStatus gives (MS_*)
	/// </summary>
	[Flags]
	public enum ModemStatusFlags:uint
		{
		CTSOn=0x0010,
		DSROn=0x0020,
		RingOn=0x0040,
		RLSDOn=0x0080
		}

	/// <summary>
	/// The line errors ClearCommError gives (CE_*)
	/// </summary>
	[Flags]
	public enum ErrorFlags
		{
		RXOver=0x0001,
		RXOverrun=0x0002,
		RXParity=0x0004,
		RXFraming=0x0008,
		Break=0x0010,
		TXQueueFull=0x0100,
		LPTTimeout=0x0200,
		LPTIOError=0x0400,
		LPTDeviceNotSelected=0x0800,
		LPTOutOfPaper=0x1000,
		ModeUnsupported=0x8000
		}

	/// <summary>
	/// The comm functions of kernel32 (on Linux the stand-in in stubs/kernel32, see Valmebex.SerialComms.dll.config)
	/// </summary>
	public class SerialAPI
		{
		[DllImport("kernel32.dll")]
		public static extern bool SetCommMask(IntPtr hFile,Events dwEvtMask);

		[DllImport("kernel32.dll")]
		public static extern bool SetupComm(IntPtr hFile,int dwInQueue,int dwOutQueue);

		[DllImport("kernel32.dll")]
		public static extern bool PurgeComm(IntPtr hFile,PurgeFunctionFlags dwFlags);

		[DllImport("kernel32.dll")]
		public static extern bool SetCommTimeouts(IntPtr hFile,ref COMMTIMEOUTS lpCommTimeouts);

		[DllImport("kernel32.dll")]
		public static extern bool EscapeCommFunction(IntPtr hFile,EscapeFunctions dwFunc);

		[DllImport("kernel32.dll")]
		public static extern bool ClearCommError(IntPtr hFile,ref int lpErrors,ref COMSTAT lpStat);

		[DllImport("kernel32.dll",EntryPoint="ClearCommError")]
		private static extern bool ClearCommErrorNoStat(IntPtr hFile,ref int lpErrors,IntPtr lpStat);

		public static bool ClearCommError(IntPtr hFile,ref int lpErrors)
			{
			return ClearCommErrorNoStat(hFile,ref lpErrors,IntPtr.Zero);
			}

		[DllImport("kernel32.dll")]
		public static extern bool GetCommModemStatus(IntPtr hFile,out uint lpModemStat);

		[DllImport("kernel32.dll")]
		public static extern bool GetCommState(IntPtr hFile,ref DCB lpDCB);

		[DllImport("kernel32.dll")]
		public static extern bool SetCommState(IntPtr hFile,ref DCB lpDCB);

		/// <summary>
		/// Write iValue into iCount bits of usFlags, starting at bit iFirstBit (1 is the lowest bit)
		/// </summary>
		public static void SetBitFlag(ref ushort usFlags,int iFirstBit,int iCount,int iValue)
			{
			int iMask=((1<<iCount)-1)<<(iFirstBit-1);
			usFlags=(ushort)((usFlags&~iMask)|((iValue<<(iFirstBit-1))&iMask));
			}
		}
}
