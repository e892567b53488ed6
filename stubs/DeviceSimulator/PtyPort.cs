// Stand-in part: a simulated device's end of a socat pty pair (the serial line a real device sits on).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DeviceSimulator
{
	/// <summary>
	/// A device's end of a pty pair, open for reading and for writing. A device's line neither echoes nor translates:
	/// the end is set raw (a reopened pty end starts again with echo on).
	/// </summary>
	public sealed class PtyPort : IDisposable
	{
		public readonly FileStream Input;
		public readonly FileStream Output;

		//----------------------------------------------------------------
		public PtyPort(string a_sPath)
		{
			Input = new FileStream(a_sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
			Output = new FileStream(a_sPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
			int nFd = (int)Input.SafeFileHandle.DangerousGetHandle();
			byte[] byTermios = new byte[256];
			if (tcgetattr(nFd, byTermios) == 0)
			{
				cfmakeraw(byTermios);
				tcsetattr(nFd, 0, byTermios);
			}
		}

		public void Dispose()
		{
			Input.Dispose();
			Output.Dispose();
		}

		//----------------------------------------------------------------
		[DllImport("libc", SetLastError = true)]
		private static extern int tcgetattr(int fd, byte[] termios);

		[DllImport("libc")]
		private static extern void cfmakeraw(byte[] termios);

		[DllImport("libc", SetLastError = true)]
		private static extern int tcsetattr(int fd, int optional_actions, byte[] termios);
	}
}
