// Stand-in for an M5 board: an RX21A (RX210 family) microcontroller whose reset and mode pins are driven by the
// CBUS pins of the board's FT-X bridge. Released from reset with MD and PC7 high it runs the Renesas boot mode
// (RX210 boot protocol: bit rate adjustment, inquiry/selection, erasure, user boot area programming and
// checksum); otherwise it runs the M5 user-boot loader held in its user boot area (length, command, payload,
// CRC16 frames: VL, VF, WS/BR/BS/WE, BA, RD). It keeps what it is sent: the user boot area (16 KB flash) and the
// application image, and answers from them. Start it on one end of a socat pty pair, give the other end to the
// flashing program (and to the FTD2XX_NET stand-in as FTD2XX_PORT):
//   socat pty,raw,echo=0,link=/tmp/m5sim/board pty,raw,echo=0,link=/tmp/m5sim/host &
//   mono DeviceSimulator.exe M5Board /tmp/m5sim/board --pins /tmp/m5sim/host.cbus --save /tmp/m5sim
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DeviceSimulator
{
	public class M5Board : ISimulatedDevice
	{
		public const uint cfUserBootStart = 0xFF7FC000;
		public const uint cfUserBootEnd = 0xFF7FFFFF;
		private const int cfBlockSize = 2048;

		private static readonly string[] s_DeviceCodes = { "D210", "D211" };
		private static readonly string[] s_Products = { "RX210LE", "RX210BE" };
		private static readonly byte[] s_Ratios = { 1, 2, 4, 8 };
		private const ushort cfMinFreq = 800, cfMaxFreq = 5000;		// 8 .. 50 MHz, units of 10 kHz

		public Action<string> Log = s => { };
		/// <summary>Raised when a firmware image or the user boot area has been completely received.</summary>
		public event Action Programmed;

		/// <summary>Application image as received through the loader (the .m5f file), null when erased.</summary>
		public byte[] Firmware;
		/// <summary>User boot area 0xFF7FC000..0xFF7FFFFF; it holds the loader.</summary>
		public readonly byte[] UserBootArea = new byte[cfUserBootEnd - cfUserBootStart + 1];

		private string m_PinsFile;
		private long m_PinsRead;
		private byte m_Pins;					// CBUS: 0x08 RES_1 (reset), 0x04 RES_2, 0x02 MD, 0x01 PC7
		private bool m_BootMode;
		private readonly List<byte> m_Rx = new List<byte>();
		private Stream m_Port;

		private MemoryStream m_Image;
		private uint m_ReqAddr, m_ReqLen;

		private int m_Phase;					// boot mode: 0 bit rate, 1 wait 0x55, 2 inquiry, 3 wait bit rate confirm, 4 programming/erasure
		private bool m_BitRateSet, m_BootAreaSelected;

		/// <summary>A board as DeviceSimulator starts it; Run's options name the pins file.</summary>
		public M5Board() : this(null)
		{
		}

		/// <param name="pinsFile">File the bridge appends each CBUS pin state to (FTD2XX_NET: &lt;port&gt;.cbus); null: no pin control, the loader runs.</param>
		public M5Board(string pinsFile)
		{
			for ( int i = 0 ; i < UserBootArea.Length ; i++ ) UserBootArea[i] = 0xFF;
			Encoding.ASCII.GetBytes("M5 USER BOOT LOADER").CopyTo(UserBootArea, 0);
			FollowPins(pinsFile);
		}

		/// <summary>Takes the pin states from the file from now on, starting from the last one it holds.</summary>
		private void FollowPins(string pinsFile)
		{
			m_PinsFile = pinsFile;
			if ( m_PinsFile != null && File.Exists(m_PinsFile) ) {
				byte[] pins = File.ReadAllBytes(m_PinsFile);
				m_PinsRead = pins.Length;
				if ( pins.Length > 0 ) m_Pins = pins[pins.Length - 1];
			}
		}

		/// <summary>
		/// Serves the pty (options: [--pins &lt;cbus file&gt;] [--save &lt;folder&gt;]; each image or user boot area
		/// completely received is written to the folder) until it closes.
		/// </summary>
		public void Run(string a_sPortPath, string[] a_sOptions)
		{
			string save = null;
			for ( int i = 0 ; i + 1 < a_sOptions.Length ; i += 2 ) {
				if ( a_sOptions[i] == "--pins" ) FollowPins(a_sOptions[i + 1]);
				if ( a_sOptions[i] == "--save" ) save = a_sOptions[i + 1];
			}
			Log = Console.WriteLine;
			Programmed += () => {
				if ( save == null ) return;
				if ( Firmware != null ) File.WriteAllBytes(Path.Combine(save, "firmware.bin"), Firmware);
				File.WriteAllBytes(Path.Combine(save, "userboot.bin"), UserBootArea);
			};
			using ( PtyPort port = new PtyPort(a_sPortPath) ) {
				Serve(port.Input, port.Output);
			}
		}

		/// <summary>
		/// Serves the port (read and write side) until it closes.
		/// </summary>
		public void Serve(Stream input, Stream output)
		{
			m_Port = output;
			byte[] buf = new byte[8192];
			try {
				int n;
				while ( (n = input.Read(buf, 0, buf.Length)) > 0 ) {
					ReadPins();
					if ( (m_Pins & 0x08) != 0 ) continue;		// held in reset
					for ( int i = 0 ; i < n ; i++ ) m_Rx.Add(buf[i]);
					if ( m_BootMode ) BootModeReceive(); else LoaderReceive();
				}
			} catch ( IOException ) {
			}
		}

		/// <summary>
		/// Follows the pin states written since the last call; a release of RES_1 starts the chip in the mode
		/// MD and PC7 select.
		/// </summary>
		private void ReadPins()
		{
			if ( m_PinsFile == null || !File.Exists(m_PinsFile) ) return;
			byte[] pins = File.ReadAllBytes(m_PinsFile);
			for ( long i = m_PinsRead ; i < pins.Length ; i++ ) {
				if ( (m_Pins & 0x08) != 0 && (pins[i] & 0x08) == 0 ) {
					m_BootMode = (pins[i] & 0x03) == 0x03;
					m_Rx.Clear();
					m_Image = null;
					m_Phase = 0;
					m_BitRateSet = m_BootAreaSelected = false;
					Log(m_BootMode ? "reset released: boot mode" : "reset released: user boot loader");
				}
				m_Pins = pins[i];
			}
			m_PinsRead = pins.Length;
		}

		private void Send(params byte[] data)
		{
			m_Port.Write(data, 0, data.Length);
			m_Port.Flush();
		}

		public static uint Sum32(byte[] data)
		{
			uint sum = 0;
			foreach ( byte b in data ) sum += b;
			return sum;
		}

		#region User boot loader (M5 flash protocol)
		/// <summary>
		/// CRC-16 of the frames: reflected polynomial 0x8408, start 0xFFFF, no final XOR.
		/// </summary>
		public static ushort Crc16(byte[] data, int count)
		{
			ushort crc = 0xFFFF;
			for ( int i = 0 ; i < count ; i++ ) {
				crc ^= data[i];
				for ( int bit = 0 ; bit < 8 ; bit++ ) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
			}
			return crc;
		}

		private void SendFrame(string cmd, params byte[] payload)
		{
			byte[] f = new byte[payload.Length + 6];
			f[0] = (byte)f.Length;
			f[1] = (byte)(f.Length >> 8);
			f[2] = (byte)cmd[0];
			f[3] = (byte)cmd[1];
			payload.CopyTo(f, 4);
			ushort crc = Crc16(f, f.Length - 2);
			f[f.Length - 2] = (byte)crc;
			f[f.Length - 1] = (byte)(crc >> 8);
			Send(f);
		}

		private void LoaderReceive()
		{
			while ( m_Rx.Count >= 2 ) {
				int len = m_Rx[0] | m_Rx[1] << 8;
				if ( len < 6 ) {
					m_Rx.Clear();
					return;
				}
				if ( m_Rx.Count < len ) return;
				byte[] f = m_Rx.GetRange(0, len).ToArray();
				m_Rx.RemoveRange(0, len);
				if ( Array.TrueForAll(UserBootArea, b => b == 0xFF) ) continue;	// no loader: nothing answers
				if ( Crc16(f, len - 2) != (f[len - 2] | f[len - 1] << 8) ) {
					SendFrame("WE", 6);
					continue;
				}
				LoaderCommand(Encoding.ASCII.GetString(f, 2, 2), f, len);
			}
		}

		private void LoaderCommand(string cmd, byte[] f, int len)
		{
			switch ( cmd ) {
				case "VL":
					SendFrame("VL", Encoding.ASCII.GetBytes("RX21A-LDR " + Sum32(UserBootArea).ToString("X8")));
					break;
				case "VF":
					string version = "NO VALID APP";
					if ( Firmware != null ) {
						StringBuilder sb = new StringBuilder();
						for ( int i = 4 ; i < 20 && i < Firmware.Length ; i++ ) if ( Firmware[i] >= 0x20 && Firmware[i] < 0x7F ) sb.Append((char)Firmware[i]);
						version = sb.ToString();
					}
					SendFrame("VF", Encoding.ASCII.GetBytes(version));
					break;
				case "WS":
					Firmware = null;
					m_Image = new MemoryStream();
					Log("loader: application area erased");
					RequestBlock(0);
					break;
				case "BS":
					int count = len - 6;
					if ( m_Image == null || count > m_ReqLen ) {
						SendFrame("WE", 6);
						break;
					}
					m_Image.Position = m_ReqAddr;
					m_Image.Write(f, 4, count);
					if ( count < m_ReqLen ) {
						Firmware = m_Image.ToArray();
						m_Image = null;
						Log("loader: firmware received, " + Firmware.Length + " bytes, sum " + Sum32(Firmware).ToString("X8"));
						SendFrame("WE", 0);
						if ( Programmed != null ) Programmed();
					} else {
						RequestBlock(m_ReqAddr + m_ReqLen);
					}
					break;
				case "BA":
					m_Image = null;
					SendFrame("BA");
					break;
				case "RD":
					m_Image = null;
					SendFrame("RD", 0);
					Log("loader: software reset");
					break;
				case "RL":
					SendFrame("RL", 0xFF);
					break;
			}
		}

		private void RequestBlock(uint addr)
		{
			m_ReqAddr = addr;
			m_ReqLen = cfBlockSize;
			byte[] p = new byte[8];
			BitConverter.GetBytes(m_ReqAddr).CopyTo(p, 0);
			BitConverter.GetBytes(m_ReqLen).CopyTo(p, 4);
			SendFrame("BR", p);
		}
		#endregion

		#region Boot mode (RX210 boot protocol)
		/// <summary>
		/// Reply with size and SUM, chosen so that all bytes add up to 0.
		/// </summary>
		private void Reply(byte code, params byte[] data)
		{
			byte[] r = new byte[data.Length + 3];
			r[0] = code;
			r[1] = (byte)data.Length;
			data.CopyTo(r, 2);
			int sum = 0;
			for ( int i = 0 ; i < r.Length - 1 ; i++ ) sum += r[i];
			r[r.Length - 1] = (byte)(0x100 - (sum & 0xFF));
			Send(r);
		}

		private void BootError(byte cmd, byte code)
		{
			Send((byte)(0x80 | cmd), code);
		}

		/// <summary>
		/// Length of the command frame at the head of the input, 0 while incomplete.
		/// </summary>
		private int BootFrameLength()
		{
			switch ( m_Rx[0] ) {
				case 0x10:
				case 0x11:
				case 0x3F:
					return m_Rx.Count < 2 ? 0 : m_Rx[1] + 3;
				case 0x50:
					if ( m_Rx.Count < 5 ) return 0;
					return m_Rx[1] == 0xFF && m_Rx[2] == 0xFF && m_Rx[3] == 0xFF && m_Rx[4] == 0xFF ? 6 : 262;
				default:
					return 1;
			}
		}

		private void BootModeReceive()
		{
			while ( m_Rx.Count > 0 ) {
				byte cmd = m_Rx[0];
				if ( m_Phase < 2 || m_Phase == 3 ) {
					m_Rx.RemoveAt(0);
					if ( m_Phase == 0 && cmd == 0x00 ) {			// bit rate measured on the first 0x00
						Send(0x00);
						m_Phase = 1;
					} else if ( m_Phase == 1 && cmd == 0x55 ) {
						Send(0xE6);
						m_Phase = 2;
					} else if ( m_Phase == 3 && cmd == 0x06 ) {	// new bit rate confirmed
						Send(0x06);
						m_BitRateSet = true;
						m_Phase = 2;
					}
					continue;
				}
				int len = BootFrameLength();
				if ( len == 0 || m_Rx.Count < len ) return;
				byte[] f = m_Rx.GetRange(0, len).ToArray();
				m_Rx.RemoveRange(0, len);
				int sum = 0;
				foreach ( byte b in f ) sum += b;
				if ( len > 1 && (sum & 0xFF) != 0 ) {
					BootError(cmd, 0x11);
					continue;
				}
				BootCommand(cmd, f);
			}
		}

		private void BootCommand(byte cmd, byte[] f)
		{
			bool programming = m_Phase == 4;
			switch ( cmd ) {
				case 0x20:
					List<byte> devices = new List<byte> { (byte)s_DeviceCodes.Length };
					for ( int i = 0 ; i < s_DeviceCodes.Length ; i++ ) {
						devices.Add((byte)(4 + s_Products[i].Length));
						devices.AddRange(Encoding.ASCII.GetBytes(s_DeviceCodes[i] + s_Products[i]));
					}
					Reply(0x30, devices.ToArray());
					break;
				case 0x10:
					if ( Array.IndexOf(s_DeviceCodes, Encoding.ASCII.GetString(f, 2, 4)) < 0 ) BootError(cmd, 0x21); else Send(0x06);
					break;
				case 0x21:
					Reply(0x31, 0x00);
					break;
				case 0x11:
					if ( f[2] != 0x00 ) BootError(cmd, 0x22); else Send(0x06);
					break;
				case 0x22:
					List<byte> ratios = new List<byte> { 2 };
					for ( int t = 0 ; t < 2 ; t++ ) {
						ratios.Add((byte)s_Ratios.Length);
						ratios.AddRange(s_Ratios);
					}
					Reply(0x32, ratios.ToArray());
					break;
				case 0x23:
					Reply(0x33, 2, cfMinFreq >> 8, cfMinFreq & 0xFF, cfMaxFreq >> 8, cfMaxFreq & 0xFF, cfMinFreq >> 8, cfMinFreq & 0xFF, cfMaxFreq >> 8, cfMaxFreq & 0xFF);
					break;
				case 0x24:
					Reply(0x34, 1, 0xFF, 0x7F, 0xC0, 0x00, 0xFF, 0x7F, 0xFF, 0xFF);
					break;
				case 0x4F:
					Reply(0x5F, (byte)(programming ? 0x3F : (m_BitRateSet ? 0x1F : 0x13)), 0x00);
					break;
				case 0x3F:
					int rate = f[2] << 8 | f[3];
					int freq = f[4] << 8 | f[5];
					if ( Array.IndexOf(new[] { 96, 192, 384, 576, 768, 1152 }, rate) < 0 ) BootError(cmd, 0x24);
					else if ( freq < cfMinFreq || freq > cfMaxFreq ) BootError(cmd, 0x25);
					else if ( f[6] != 2 || Array.IndexOf(s_Ratios, f[7]) < 0 || Array.IndexOf(s_Ratios, f[8]) < 0 ) BootError(cmd, 0x26);
					else {
						Send(0x06);
						m_Phase = 3;
					}
					break;
				case 0x40:
					if ( !m_BitRateSet ) {
						BootError(cmd, 0x80);
						break;
					}
					for ( int i = 0 ; i < UserBootArea.Length ; i++ ) UserBootArea[i] = 0xFF;
					Firmware = null;
					Log("boot mode: flash erased");
					Send(0x26);								// ID code protection disabled
					m_Phase = 4;
					break;
				case 0x42:
					if ( !programming ) BootError(cmd, 0x80);
					else {
						m_BootAreaSelected = true;
						Send(0x06);
					}
					break;
				case 0x50:
					uint addr = (uint)(f[1] << 24 | f[2] << 16 | f[3] << 8 | f[4]);
					if ( !m_BootAreaSelected ) BootError(cmd, 0x54);
					else if ( addr == 0xFFFFFFFF ) {
						m_BootAreaSelected = false;
						Log("boot mode: user boot area programmed, sum " + Sum32(UserBootArea).ToString("X8"));
						Send(0x06);
						if ( Programmed != null ) Programmed();
					} else if ( addr < cfUserBootStart || addr > cfUserBootEnd - 255 || (addr & 0xFF) != 0 ) BootError(cmd, 0x2A);
					else {
						int offset = (int)(addr - cfUserBootStart);
						bool ok = true;
						for ( int i = 0 ; i < 256 ; i++ ) {
							UserBootArea[offset + i] &= f[5 + i];		// flash bits only go from 1 to 0
							ok &= UserBootArea[offset + i] == f[5 + i];
						}
						if ( ok ) Send(0x06); else BootError(cmd, 0x53);
					}
					break;
				case 0x4A:
					if ( !programming ) BootError(cmd, 0x80);
					else {
						uint sum = Sum32(UserBootArea);
						Reply(0x5A, (byte)(sum >> 24), (byte)(sum >> 16), (byte)(sum >> 8), (byte)sum);
					}
					break;
				default:
					BootError(cmd, 0x80);
					break;
			}
		}
		#endregion
	}
}
