// Programs a .mot boot image into the RX21A user boot area of the board on a serial port (FTDI bridge
// configuration, reset into boot mode, erase, program, checksum, restart into user boot mode).
//   M5BootProgram.exe <serial port> <bootloader.mot>
using System;
using System.Threading;
using M5FlashLib;

namespace M5BootProgram
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if ( args.Length < 2 ) {
				Console.Error.WriteLine("usage: M5BootProgram <serial port> <bootloader.mot>");
				return 2;
			}
			M5BootLib boot = new M5BootLib(null, new COMHandle(null));
			boot.vfComPort = args[0];
			boot.vfPathNameFileName = args[1];
			string shown = null;
			boot.vfGraphManageLib = () => {
				if ( boot.vfBootProgressText != shown ) Console.WriteLine(shown = boot.vfBootProgressText);
			};
			boot.M5BootExe(FSMBoot.eBootModes.cfCOMPLETE, Board.EnumMicroType.RX21A, FSMBoot.EnumProgramCaller.TESTBENCH);
			while ( boot.vfProgressSts == (uint)M5BootLib.eStatus.cfBUSY ) Thread.Sleep(100);
			bool ok = boot.vfProgressSts == (uint)M5BootLib.eStatus.cfOK;
			Console.WriteLine(ok ? "boot: SUCCESS, " + boot.vfInfoProgr.ByteProgr + " bytes in " + boot.vfInfoProgr.Duration + " ms" : "boot: ERROR " + boot.vfErrorDesc);
			boot.sM5BootEnd();
			return ok ? 0 : 1;
		}
	}
}
