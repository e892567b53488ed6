// Stand-in for an M5 board on the test bench: start it on one end of a socat pty pair, give the other end to
// the flashing program (and to the FTD2XX_NET stand-in as FTD2XX_PORT).
//   socat pty,raw,echo=0,link=/tmp/m5sim/board pty,raw,echo=0,link=/tmp/m5sim/host &
//   mono M5BoardSim.exe /tmp/m5sim/board --pins /tmp/m5sim/host.cbus --save /tmp/m5sim
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace M5BoardSim
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if ( args.Length < 1 ) {
				Console.Error.WriteLine("usage: M5BoardSim <pty> [--pins <cbus file>] [--save <folder>]");
				return 2;
			}
			string pins = null, save = null;
			for ( int i = 1 ; i + 1 < args.Length ; i += 2 ) {
				if ( args[i] == "--pins" ) pins = args[i + 1];
				if ( args[i] == "--save" ) save = args[i + 1];
			}
			M5Board board = new M5Board(pins);
			board.Log = Console.WriteLine;
			board.Programmed += () => {
				if ( save == null ) return;
				if ( board.Firmware != null ) File.WriteAllBytes(Path.Combine(save, "firmware.bin"), board.Firmware);
				File.WriteAllBytes(Path.Combine(save, "userboot.bin"), board.UserBootArea);
			};
			using ( FileStream input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1) )
			using ( FileStream output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1) ) {
				MakeRaw(input);
				board.Run(input, output);
			}
			return 0;
		}

		[DllImport("libc", SetLastError = true)]
		private static extern int tcgetattr(int fd, byte[] termios);

		[DllImport("libc")]
		private static extern void cfmakeraw(byte[] termios);

		[DllImport("libc", SetLastError = true)]
		private static extern int tcsetattr(int fd, int optional_actions, byte[] termios);

		/// <summary>
		/// A board's serial line neither echoes nor translates: the pty end is set raw (a reopened pty end
		/// starts again with echo on).
		/// </summary>
		public static void MakeRaw(FileStream port)
		{
			int fd = (int)port.SafeFileHandle.DangerousGetHandle();
			byte[] termios = new byte[256];
			if ( tcgetattr(fd, termios) == 0 ) {
				cfmakeraw(termios);
				tcsetattr(fd, 0, termios);
			}
		}
	}
}
