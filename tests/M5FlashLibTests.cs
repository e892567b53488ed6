/*
 * Tests the flash library: the frame checksum, the .m5f and S-record (.mot) parsers, and whole
 * programming runs. In each run an example program on the host side talks over a pty pair to a
 * simulated board served in this process. Parser tests write generated images into a temporary
 * folder. Run tests build a SimulatedBoard, whose folder holds both the image and the line, start
 * the host program under mono, then compare the board's firmware or user boot area with the image.
 * Images come from Random seeded with their size, so every run writes the same bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using M5FlashLib;
using Xunit;
using M5Board = DeviceSimulator.M5Board;

namespace DalleRex.Tests
{
	/// <summary>
	/// 015: frame CRC, the .m5f and S-record parsers, and flash / boot programming runs against the simulated
	/// board (socat pty pair, board in this process, the example programs as the host side).
	/// </summary>
	public class M5FlashLibTests
	{
		[Fact]
		public void FrameChecksum_IsCrc16WithoutFinalXor()
		{
			// No ports are needed to compute a checksum. The variables are initialised first, then
			// the private method is reached through reflection, with the buffer and its length as
			// arguments.
			FSMFlash fsm = new FSMFlash(null, null);
			fsm.sPrg_InitVar();
			MethodInfo crc = typeof(FSMFlash).GetMethod("fCheckSumCalc", BindingFlags.NonPublic | BindingFlags.Instance);
			byte[] data = Encoding.ASCII.GetBytes("123456789");
			object[] args = { data, data.Length };
			Assert.Equal((ushort)0x6F91, (ushort)crc.Invoke(fsm, args));
		}

		/// <summary>
		/// A 5000-byte .m5f is accepted as type 0, family 1, and a 300-byte .m5t as type 1, family
		/// 0. A 100-byte .m5f and a .bin are refused, so only the accepted cases check the parsed
		/// fields.
		/// </summary>
		[Theory]
		[InlineData("fw.m5f", "MV110_P2 V1.00  ", 5000, true, 0, 1)]
		[InlineData("fw.m5t", "MV252_P1 T2     ", 300, true, 1, 0)]
		[InlineData("fw.m5f", "MV110_P2 V1.00  ", 100, false, 0, 0)]
		[InlineData("fw.bin", "MV110_P2 V1.00  ", 5000, false, 0, 0)]
		public void M5fParser_ReadsTypeCardAndFamily(string name, string id, int size, bool ok, byte type, byte family)
		{
			using ( TempFolder dir = new TempFolder("m5test-", true) ) {
				string file = Path.Combine(dir.Folder, name);
				File.WriteAllBytes(file, M5fImage(id, size));
				M5FHandle m5f = new M5FHandle { vfPathNameFileName = file };
				Assert.Equal(ok, m5f.M5FHandleMain());
				if ( ok ) {
					Assert.Equal(type, m5f.vfFileType);
					Assert.Equal(family, m5f.vfProcFamilyM5f);
					// The card is the first five characters of the id, e.g. MV110 from "MV110_P2
					// V1.00  ".
					Assert.Equal(id.Substring(0, 5), m5f.vfCardM5f);
					// The whole file, header included, is kept as the file data.
					Assert.Equal(File.ReadAllBytes(file), m5f.vfFileData);
				}
			}
		}

		/// <summary>
		/// Every case writes a 4096-byte image, which is 256 data records after the header at index
		/// 0, with the header M5LDR_B3. The family case instead writes M5LDR_C0 and is read with
		/// micro 0. Each fault case must fail with its text inside vfMOTErrorHandle.
		/// </summary>
		[Theory]
		[InlineData("", null)]
		[InlineData("checksum", "MOT data checksum is wrong")]
		[InlineData("nos7", "termiantion line")]
		[InlineData("order", "MOT data index")]
		[InlineData("family", "Bootloader not compatible with RX21A")]
		public void MotParser_LoadsImageOrNamesTheFault(string fault, string error)
		{
			using ( TempFolder dir = new TempFolder("m5test-", true) ) {
				byte[] image = BootImage(4096);
				string file = Path.Combine(dir.Folder, "boot.mot");
				File.WriteAllText(file, Mot(image, fault == "family" ? "M5LDR_C0" : "M5LDR_B3", fault));
				MOTHandle mot = new MOTHandle { vfPathNameFileName = file, micro = 0 };
				Assert.Equal(error == null, mot.MotHandleMain());
				if ( error == null ) {
					// The board number 3 is expected from the M5LDR_B3 header.
					Assert.Equal(3, mot.BoardFromHeaderMot);
					Assert.Equal(image.Length, mot.vfDataLength);
					Assert.Equal(image, mot.vfFirmwareData.Take(image.Length).ToArray());
					// The checksum covers the whole 16 KB user boot area, erased (0xFF) beyond the image.
					Assert.Equal(M5Board.Sum32(image) + 0xFFu * (16384 - 4096), mot.vfUserBootChecksum);
				} else {
					Assert.Contains(error, mot.vfMOTErrorHandle);
				}
			}
		}

		[Fact]
		public void MotParser_RX64MImage_KeepsItsOptionSettingsOutOfTheUserBootArea()
		{
			using ( TempFolder dir = new TempFolder("m5test-", true) ) {
				byte[] image = BootImage(64);
				List<string> lines = new List<string> { Record(0, "0000", Encoding.ASCII.GetBytes("M5LDR_C3")) };
				for ( int off = 0 ; off < image.Length ; off += 16 ) lines.Add(Record(3, (0xFF7F8000u + (uint)off).ToString("X8"), image.Skip(off).Take(16).ToArray()));
				// An S2 record at 0x120040, outside the data records' address range, carries 16
				// bytes of 0x5A. With micro 1 and header M5LDR_C3, the image bytes must still come
				// through unchanged.
				lines.Add(Record(2, "120040", Enumerable.Repeat((byte)0x5A, 16).ToArray()));
				lines.Add(Record(7, "FF7F8000", new byte[0]));
				string file = Path.Combine(dir.Folder, "boot.mot");
				File.WriteAllText(file, string.Join("\r\n", lines) + "\r\n");
				MOTHandle mot = new MOTHandle { vfPathNameFileName = file, micro = 1 };
				// The parser's error text is the assertion message, so a failure shows its cause.
				Assert.True(mot.MotHandleMain(), mot.vfMOTErrorHandle);
				Assert.Equal(image, mot.vfFirmwareData.Take(image.Length).ToArray());
			}
		}

		[Theory]
		[InlineData(5000, 0)]	// not a whole number of 2048-byte blocks
		[InlineData(100, 1)]	// refused by the file check (min 128 bytes): the panel shows the error and unlocks
		public void FlashPanel_FlashesFirmwareIntoTheBoard(int size, int exitCode)
		{
			using ( SimulatedBoard sim = new SimulatedBoard() ) {
				byte[] firmware = M5fImage("MV110_P2 V2.01  ", size);
				string file = Path.Combine(sim.Dir, "app.m5f");
				File.WriteAllBytes(file, firmware);
				// --close follows the file; RunHost puts the host port before both.
				Assert.Equal(exitCode, sim.RunHost("M5FlashPanel.exe", file, "--close"));
				// Exit code 0 must leave exactly the file as the board's firmware, exit code 1
				// must leave the board with none (null).
				Assert.Equal(exitCode == 0 ? firmware : null, sim.Board.Firmware);
			}
		}

		/// <summary>
		/// A B0 header is programmed and the program exits 0. A B1 header makes it exit 1 with the
		/// board untouched.
		/// </summary>
		[Theory]
		[InlineData("M5LDR_B0", 0)]
		[InlineData("M5LDR_B1", 1)]
		public void BootProgram_ProgramsTheUserBootAreaOfTheMatchingBoard(string header, int exitCode)
		{
			using ( SimulatedBoard sim = new SimulatedBoard() ) {
				byte[] image = BootImage(600);		// smaller than the 16 KB user boot area
				string file = Path.Combine(sim.Dir, "boot.mot");
				File.WriteAllText(file, Mot(image, header, ""));
				Assert.Equal(exitCode, sim.RunHost("M5BootProgram.exe", file));
				if ( exitCode == 0 ) {
					// 600 image bytes are followed by 16384 - 600 = 15784 erased bytes, filling
					// the area.
					Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 16384 - 600)), sim.Board.UserBootArea);
				} else {
					Assert.Equal("M5 USER BOOT LOADER", Encoding.ASCII.GetString(sim.Board.UserBootArea, 0, 19));	// not erased
				}
			}
		}

		#region files
		private static byte[] M5fImage(string id, int size)
		{
			byte[] data = new byte[size];
			new Random(size).NextBytes(data);
			// The header is "M5F", a zero byte and the 16-character id, 20 bytes in all. It is cut
			// to the image length when that is shorter, so a small image holds as much header as
			// fits.
			Encoding.ASCII.GetBytes("M5F\0" + id).Take(Math.Min(20, size)).ToArray().CopyTo(data, 0);
			return data;
		}

		private static byte[] BootImage(int size)
		{
			byte[] data = new byte[size];
			new Random(size).NextBytes(data);
			return data;
		}

		/// <summary>
		/// Builds one S-record line. Count is the address and data bytes plus the checksum byte,
		/// and the checksum is the ones' complement of the low byte of count plus all those bytes.
		/// For type 7 at FF7FC000 with no data: 255+127+192+0 = 574, plus count 5 = 579 = 0x243,
		/// complemented low byte 0xBC, giving S705FF7FC000BC.
		/// </summary>
		private static string Record(int type, string address, byte[] data)
		{
			byte[] bytes = Enumerable.Range(0, address.Length / 2).Select(i => Convert.ToByte(address.Substring(2 * i, 2), 16)).Concat(data).ToArray();
			int count = bytes.Length + 1;
			int sum = ~(count + bytes.Sum(b => b)) & 0xFF;
			return "S" + type + count.ToString("X2") + address + string.Concat(data.Select(b => b.ToString("X2"))) + sum.ToString("X2");
		}

		/// <summary>
		/// S-record file of the image at the RX21A user boot area, 16 bytes a record; fault "checksum", "nos7"
		/// or "order" spoils it.
		/// </summary>
		private static string Mot(byte[] image, string header, string fault)
		{
			List<string> lines = new List<string> { Record(0, "0000", Encoding.ASCII.GetBytes(header)) };
			// Data records start at 0xFF7FC000 in 16-byte steps; a 600-byte image gives 38
			// records, the last holding 8 bytes.
			for ( int off = 0 ; off < image.Length ; off += 16 ) lines.Add(Record(3, (0xFF7FC000u + (uint)off).ToString("X8"), image.Skip(off).Take(16).ToArray()));
			// The last two hex digits (the checksum) become 00, or 01 when they already are 00, so
			// this record's checksum is always wrong. Index 5 needs at least five data records.
			if ( fault == "checksum" ) lines[5] = lines[5].Substring(0, lines[5].Length - 2) + (lines[5].EndsWith("00") ? "01" : "00");
			// Swapping the records at offsets 32 and 48 (indexes 3 and 4) breaks the address
			// order.
			if ( fault == "order" ) {
				string l = lines[3];
				lines[3] = lines[4];
				lines[4] = l;
			}
			// Without this end record the file has no termination line.
			if ( fault != "nos7" ) lines.Add(Record(7, "FF7FC000", new byte[0]));
			return string.Join("\r\n", lines) + "\r\n";
		}
		#endregion

		/// <summary>
		/// A socat pty pair: the simulated board serves one end in this process, the host program gets the
		/// other (as its serial port and as the FTD2XX_NET bridge's port).
		/// </summary>
		private sealed class SimulatedBoard : IDisposable
		{
			private readonly TempFolder m_Dir = new TempFolder("m5test-", true);
			public readonly M5Board Board;
			private readonly DeviceLine m_Line;

			public string Dir { get { return m_Dir.Folder; } }
			/// <summary>The host end of the line (DeviceLine's "pc").</summary>
			private string HostPort { get { return Path.Combine(Dir, "pc"); } }

			public SimulatedBoard()
			{
				// The board is given the host port name with .cbus appended; the line is opened in
				// the test folder, with Board.Serve answering on the board's end.
				Board = new M5Board(HostPort + ".cbus");
				m_Line = new DeviceLine(Dir, 0, Board.Serve);
			}

			/// <summary>
			/// Runs an example program on the host port (60 s at most) and returns its exit code.
			/// </summary>
			public int RunHost(string exe, params string[] args)
			{
				// Walks up from the test binaries until a folder holding stubs is found, to locate
				// the preload library; the program itself is taken from the binaries folder.
				string root = AppDomain.CurrentDomain.BaseDirectory;
				while ( !Directory.Exists(Path.Combine(root, "stubs")) ) root = Path.GetDirectoryName(root.TrimEnd('/'));
				ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" \"" + HostPort + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) {
					UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
				};
				// The preload library and FTD2XX_PORT both point the host program at the host end
				// of the pty pair.
				psi.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(root, "stubs", "ptyserial", "bin", "libptyserial.so");
				psi.EnvironmentVariables["FTD2XX_PORT"] = HostPort;
				using ( Process p = Process.Start(psi) ) {
					// Both redirected streams are read while the program runs, so a full pipe
					// cannot stall it; stderr is dropped and stdout printed once the program
					// exits.
					p.StandardError.ReadToEndAsync();
					System.Threading.Tasks.Task<string> output = p.StandardOutput.ReadToEndAsync();
					// After 60000 ms the program is killed and the test fails with a
					// TimeoutException.
					if ( !p.WaitForExit(60000) ) {
						p.Kill();
						throw new TimeoutException(exe + " did not finish");
					}
					Console.WriteLine(output.Result);
					return p.ExitCode;
				}
			}

			public void Dispose()
			{
				// The line is closed before the folder that holds its port is removed.
				m_Line.Dispose();
				m_Dir.Dispose();
			}
		}
	}
}
