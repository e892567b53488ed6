using System;
using System.Runtime.InteropServices;

namespace Valmebex.Win32{

	[Flags]
	public enum GenericRights:uint
		{
		GENERIC_READ=0x80000000,
		GENERIC_WRITE=0x40000000
		}

	public enum ShareMode:uint
		{
		Exclusive=0
		}

	public enum CreationDisposition:uint
		{
		OpenExisting=3
		}

	public enum FileAttributes:uint
		{
		Normal=0x80
		}

	/// <summary>
	/// OVERLAPPED: the state of an overlapped read or write
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct OVERLAPPED
		{
		public UIntPtr Internal;
		public UIntPtr InternalHigh;
		public uint Offset;
		public uint OffsetHigh;
		public IntPtr hEvent;
		}

	/// <summary>
	/// The file functions of kernel32 (on Linux the stand-in in stubs/kernel32, see Valmebex.SerialComms.dll.config)
	/// </summary>
	public class Win32API
		{
		public static readonly IntPtr INVALID_HANDLE_VALUE=new IntPtr(-1);
		public const int ERROR_IO_PENDING=997;

		[DllImport("kernel32.dll",EntryPoint="CreateFileA",CharSet=CharSet.Ansi)]
		private static extern IntPtr CreateFile(string lpFileName,GenericRights dwDesiredAccess,ShareMode dwShareMode,IntPtr lpSecurityAttributes,
			CreationDisposition dwCreationDisposition,FileAttributes dwFlagsAndAttributes,IntPtr hTemplateFile);

		/// <summary>
		/// Open a file or device (such as \\.\COM1) with the default security
		/// </summary>
		public static IntPtr CreateFile(string lpFileName,GenericRights dwDesiredAccess,ShareMode dwShareMode,
			CreationDisposition dwCreationDisposition,FileAttributes dwFlagsAndAttributes,IntPtr hTemplateFile)
			{
			return CreateFile(lpFileName,dwDesiredAccess,dwShareMode,IntPtr.Zero,dwCreationDisposition,dwFlagsAndAttributes,hTemplateFile);
			}

		[DllImport("kernel32.dll")]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll")]
		public static extern bool ReadFile(IntPtr hFile,byte[] lpBuffer,int nNumberOfBytesToRead,ref int lpNumberOfBytesRead,IntPtr lpOverlapped);

		[DllImport("kernel32.dll")]
		public static extern bool ReadFile(IntPtr hFile,IntPtr lpBuffer,int nNumberOfBytesToRead,ref int lpNumberOfBytesRead,IntPtr lpOverlapped);

		public static bool ReadFile(IntPtr hFile,byte[] lpBuffer,int nNumberOfBytesToRead,ref int lpNumberOfBytesRead)
			{
			return ReadFile(hFile,lpBuffer,nNumberOfBytesToRead,ref lpNumberOfBytesRead,IntPtr.Zero);
			}

		[DllImport("kernel32.dll")]
		public static extern bool WriteFile(IntPtr hFile,byte[] lpBuffer,int nNumberOfBytesToWrite,ref int lpNumberOfBytesWritten,IntPtr lpOverlapped);

		[DllImport("kernel32.dll")]
		public static extern bool GetOverlappedResult(IntPtr hFile,IntPtr lpOverlapped,ref int lpNumberOfBytesTransferred,bool bWait);

		/// <summary>
		/// The error code of the last kernel32 call that failed on this thread
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern int GetLastError();

		public static bool IsValidHandle(IntPtr hObject)
			{
			return (hObject!=IntPtr.Zero)&&(hObject!=INVALID_HANDLE_VALUE);
			}
		}
}
