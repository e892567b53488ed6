using System;
using System.Runtime.InteropServices;
using Valmebex.Win32;

namespace Valmebex.SerialComms{

	/// <summary>
	/// Sending, and the overlapped read.
	/// </summary>
	public partial class SerialPort
		{
		#region Sending data

		/// <summary>
		/// Send the bytes to the device. The bytes go out through the character look up table, one at a time with
		/// SendDelay ms between them when SendDelay is set. When the device echoes what it is sent
		/// (DeviceHasDuplexResponse), the echo is read back and discarded.
		/// </summary>
		/// <param name="arBuffer">The bytes to send</param>
		/// <returns>Whether every byte was written</returns>
		public bool Send(byte[] arBuffer)
			{
			if(!IsConnected){throw new SCNotConnectedException();}

			byte[] arSend=(byte[])arBuffer.Clone();
			ConvertFromASCIICharSet(arSend,CharSetLookupTable);

			// Without a delay the whole buffer goes in one write; with one, each byte is a write of its own.
			int iChunk=(SendDelay>0)?1:Math.Max(arSend.Length,1);
			int iTotalWritten=0;
			bool blnResult=true;
			while(blnResult&&(iTotalWritten<arSend.Length))
				{
				if(Cancelled){throw new SCUserCancelException();}
				if((iTotalWritten>0)&&(SendDelay>0)){System.Threading.Thread.Sleep(SendDelay);}

				byte[] arChunk=new byte[Math.Min(iChunk,arSend.Length-iTotalWritten)];
				Array.Copy(arSend,iTotalWritten,arChunk,0,arChunk.Length);
				int iWritten=0;
				blnResult=Win32API.WriteFile(GetHandle(),arChunk,arChunk.Length,ref iWritten,IntPtr.Zero);
				if(blnResult)
					{
					iTotalWritten+=iWritten;
					// The write time-out (CommTimeOuts.WriteTotalTimeoutConstant) ran out before everything went.
					if(iWritten<arChunk.Length){throw new SCTimeoutException();}
					}
				else
					{
					int iErrorFlags=0;
					SerialAPI.ClearCommError(GetHandle(),ref iErrorFlags);
					HandleCommError(iErrorFlags);
					}
				}

			// Diagnostics show the bytes as the caller gave them.
			FireCommEvent(CommsEvent,new SerialCommsEventArgs(this,CommsEventType.Transmit,arBuffer));

			if(blnResult&&DeviceHasDuplexResponse)
				{
				ReadBackDuplexResponse(arBuffer.Length);
				}

			return blnResult;
			}

		/// <summary>
		/// Read and drop the echo of iLength sent bytes. Read reports them as DuplexResponse while the flag is set.
		/// </summary>
		private void ReadBackDuplexResponse(int iLength)
			{
			bool blnRestoreBinaryVal=BinaryData;
			// Binary mode makes Read return every byte, so the echo is counted whole.
			BinaryData=true;
			m_bReadingBackDuplexResponse=true;
			try
				{
				TimeoutFlag tfTimeout=new TimeoutFlag(TimeoutPeriod * 1000);
				int iRemaining=iLength;
				while((iRemaining>0)&&(!tfTimeout.TimeoutReached)&&(!Cancelled))
					{
					byte[] arEcho=Read(null,iRemaining);
					if(arEcho!=null)
						{
						iRemaining-=arEcho.Length;
						}
					else
						{
						System.Threading.Thread.Sleep(1);
						}
					}
				if(iRemaining>0)
					{
					throw new SCTimeoutException();
					}
				}
			finally
				{
				m_bReadingBackDuplexResponse=false;
				BinaryData=blnRestoreBinaryVal;
				}
			}
		#endregion

		#region Reading Data

		/// <summary>
		/// Read up to iCount bytes with an OVERLAPPED structure, waiting for the read to complete if it is pending.
		/// The COMMTIMEOUTS of the port bound the wait.
		/// </summary>
		/// <param name="iCount">The number of bytes to read</param>
		/// <param name="arBuffer">Receives the bytes, from index 0</param>
		/// <param name="iBytesRead">The number of bytes read</param>
		/// <returns>Whether the read succeeded</returns>
		private bool ReadFileOverlapped(int iCount,ref byte[] arBuffer,ref int iBytesRead)
			{
			// The buffer and the OVERLAPPED structure stay fixed in memory until the read has completed.
			GCHandle hBuffer=GCHandle.Alloc(arBuffer,GCHandleType.Pinned);
			IntPtr pOverlapped=Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OVERLAPPED)));
			try
				{
				Marshal.StructureToPtr(new OVERLAPPED(),pOverlapped,false);
				iBytesRead=0;
				bool blnResult=Win32API.ReadFile(GetHandle(),hBuffer.AddrOfPinnedObject(),Math.Min(iCount,arBuffer.Length),ref iBytesRead,pOverlapped);
				if((!blnResult)&&(Win32API.GetLastError()==Win32API.ERROR_IO_PENDING))
					{
					blnResult=Win32API.GetOverlappedResult(GetHandle(),pOverlapped,ref iBytesRead,true);
					}
				return blnResult;
				}
			finally
				{
				Marshal.FreeHGlobal(pOverlapped);
				hBuffer.Free();
				}
			}
		#endregion
		}
}
