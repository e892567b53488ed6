// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET.FTDI), only the members M5FlashLib.COMHandle calls.
// It holds one simulated FT-X USB serial bridge: its location id, its 128-word EEPROM (kept in the file
// <port>.eeprom, so it survives like the chip's), the four modem lines wired by the board (board code, read
// through the EEPROM invert bits) and the four CBUS pins in bit-bang mode (each state appended to <port>.cbus,
// where the simulated board follows its reset and mode lines). Settings: FTD2XX_PORT = the serial port (pty) the bridge's
// virtual COM port is; FTD2XX_BOARD = board code 0..15 on the modem lines (default 0); FTD2XX_LOCID.
using System;
using System.IO;

namespace FTD2XX_NET
{
	public class FTDI
	{
		public enum FT_STATUS { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR, FT_INSUFFICIENT_RESOURCES, FT_INVALID_PARAMETER, FT_INVALID_BAUD_RATE, FT_DEVICE_NOT_OPENED_FOR_ERASE, FT_DEVICE_NOT_OPENED_FOR_WRITE, FT_FAILED_TO_WRITE_DEVICE, FT_EEPROM_READ_FAILED, FT_EEPROM_WRITE_FAILED, FT_EEPROM_ERASE_FAILED, FT_EEPROM_NOT_PRESENT, FT_EEPROM_NOT_PROGRAMMED, FT_INVALID_ARGS, FT_OTHER_ERROR }

		public enum FT_DEVICE { FT_DEVICE_BM, FT_DEVICE_AM, FT_DEVICE_100AX, FT_DEVICE_UNKNOWN, FT_DEVICE_2232, FT_DEVICE_232R, FT_DEVICE_2232H, FT_DEVICE_4232H, FT_DEVICE_232H, FT_DEVICE_X_SERIES }

		public class FT_DEVICE_INFO_NODE
		{
			public uint Flags;
			public FT_DEVICE Type;
			public uint ID;
			public uint LocId;
			public string SerialNumber;
			public string Description;
		}

		private const int cfEEWords = 128;
		private const ushort cfInvRI = 0x8000, cfInvDSR = 0x2000, cfInvDCD = 0x4000, cfInvCTS = 0x0800;

		private bool m_IsOpen;
		private ushort m_ActiveControl;		// EEPROM word 5 as loaded at the last enumeration
		private byte m_Pins = 0x0F;

		public bool IsOpen { get { return m_IsOpen; } }

		private static string Port { get { return Environment.GetEnvironmentVariable("FTD2XX_PORT"); } }

		private static uint LocId {
			get {
				uint loc;
				return uint.TryParse(Environment.GetEnvironmentVariable("FTD2XX_LOCID"), out loc) ? loc : 0x1011u;
			}
		}

		private static bool Present { get { return !string.IsNullOrEmpty(Port) && File.Exists(Port); } }

		public FTDI()
		{
			if ( Present ) m_ActiveControl = LoadEEPROM()[5];
		}

		#region EEPROM
		/// <summary>
		/// Factory contents of an FT230X: strings FTDI / FT230X Basic UART / DN0M5SIM, CBUS not GPIO.
		/// </summary>
		private static ushort[] FactoryEEPROM()
		{
			ushort[] ee = new ushort[cfEEWords];
			ee[0] = 0x0000;
			ee[4] = 0x2D80;
			ee[0x0D] = 0x0201;
			ee[0x0E] = 0x0605;
			ushort ptr = 0x50;
			ee[7] = PutString(ee, ref ptr, "FTDI");
			ee[8] = PutString(ee, ref ptr, "FT230X Basic UART");
			ee[9] = PutString(ee, ref ptr, "DN0M5SIM");
			return ee;
		}

		/// <summary>
		/// Writes a string descriptor (header 0x03nn, one word per character) and returns its pointer word
		/// (byte length high, byte address low).
		/// </summary>
		private static ushort PutString(ushort[] ee, ref ushort ptr, string s)
		{
			int len = (s.Length + 1) << 1;
			ee[ptr] = (ushort)(0x0300 + len);
			for ( int i = 0 ; i < s.Length ; i++ ) ee[ptr + 1 + i] = s[i];
			ushort desc = (ushort)(((len & 0xFF) << 8) + ((ptr << 1) & 0xFF));
			ptr = (ushort)(ptr + s.Length + 1);
			return desc;
		}

		private static string GetString(ushort[] ee, ushort desc)
		{
			int ptr = (desc & 0xFF) >> 1;
			int n = ((desc >> 8) >> 1) - 1;
			char[] c = new char[Math.Max(n, 0)];
			for ( int i = 0 ; i < c.Length && ptr + 1 + i < cfEEWords ; i++ ) c[i] = (char)(ee[ptr + 1 + i] & 0xFF);
			return new string(c);
		}

		private static ushort[] LoadEEPROM()
		{
			string file = Port + ".eeprom";
			if ( !File.Exists(file) ) return FactoryEEPROM();
			byte[] b = File.ReadAllBytes(file);
			ushort[] ee = new ushort[cfEEWords];
			for ( int i = 0 ; i < cfEEWords && 2 * i + 1 < b.Length ; i++ ) ee[i] = BitConverter.ToUInt16(b, 2 * i);
			return ee;
		}

		private static void SaveEEPROM(ushort[] ee)
		{
			byte[] b = new byte[2 * cfEEWords];
			for ( int i = 0 ; i < cfEEWords ; i++ ) BitConverter.GetBytes(ee[i]).CopyTo(b, 2 * i);
			File.WriteAllBytes(Port + ".eeprom", b);
		}
		#endregion

		public FT_STATUS GetNumberOfDevices(ref uint devcount)
		{
			devcount = Present ? 1u : 0u;
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
		{
			if ( devicelist == null ) return FT_STATUS.FT_INVALID_PARAMETER;
			if ( !Present ) return FT_STATUS.FT_OK;
			if ( devicelist.Length < 1 ) return FT_STATUS.FT_INSUFFICIENT_RESOURCES;
			ushort[] ee = LoadEEPROM();
			devicelist[0] = new FT_DEVICE_INFO_NODE {
				Flags = m_IsOpen ? 1u : 0u, Type = FT_DEVICE.FT_DEVICE_X_SERIES, ID = 0x04036015, LocId = LocId,
				SerialNumber = GetString(ee, ee[9]), Description = GetString(ee, ee[8])
			};
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS OpenByLocation(uint location)
		{
			if ( !Present || location != LocId ) return FT_STATUS.FT_DEVICE_NOT_FOUND;
			m_IsOpen = true;
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS Close()
		{
			if ( !m_IsOpen ) return FT_STATUS.FT_INVALID_HANDLE;
			m_IsOpen = false;
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS GetCOMPort(out string ComPortName)
		{
			ComPortName = m_IsOpen ? Port : "";
			return m_IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
		}

		public FT_STATUS GetDescription(out string Description)
		{
			Description = m_IsOpen ? GetString(LoadEEPROM(), LoadEEPROM()[8]) : "";
			return m_IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
		}

		/// <summary>
		/// Modem status byte (CTS 0x10, DSR 0x20, RI 0x40, DCD 0x80). The board ties a line low for each set bit
		/// of its code (RI 1, DSR 2, DCD 4, CTS 8); the chip inverts the lines whose invert bit is set in EEPROM
		/// word 5 as loaded when it enumerated.
		/// </summary>
		public FT_STATUS GetModemStatus(ref byte ModemStatus)
		{
			if ( !m_IsOpen ) return FT_STATUS.FT_DEVICE_NOT_OPENED;
			int board;
			int.TryParse(Environment.GetEnvironmentVariable("FTD2XX_BOARD"), out board);
			byte lines = (byte)(((board & 1) == 0 ? 0x40 : 0) | ((board & 2) == 0 ? 0x20 : 0) | ((board & 4) == 0 ? 0x80 : 0) | ((board & 8) == 0 ? 0x10 : 0));
			byte invert = (byte)(((m_ActiveControl & cfInvRI) != 0 ? 0x40 : 0) | ((m_ActiveControl & cfInvDSR) != 0 ? 0x20 : 0)
								| ((m_ActiveControl & cfInvDCD) != 0 ? 0x80 : 0) | ((m_ActiveControl & cfInvCTS) != 0 ? 0x10 : 0));
			ModemStatus = (byte)(lines ^ invert);
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS ReadEEPROMLocation(uint Address, ref ushort EEValue)
		{
			if ( !m_IsOpen ) return FT_STATUS.FT_DEVICE_NOT_OPENED;
			if ( Address >= cfEEWords ) return FT_STATUS.FT_INVALID_PARAMETER;
			EEValue = LoadEEPROM()[Address];
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS WriteEEPROMLocation(uint Address, ushort EEValue)
		{
			if ( !m_IsOpen ) return FT_STATUS.FT_DEVICE_NOT_OPENED;
			if ( Address >= cfEEWords ) return FT_STATUS.FT_INVALID_PARAMETER;
			ushort[] ee = LoadEEPROM();
			ee[Address] = EEValue;
			SaveEEPROM(ee);
			return FT_STATUS.FT_OK;
		}

		/// <summary>
		/// Mode 0x20 is CBUS bit-bang: the high nibble of Mask sets the outputs, the low nibble their levels.
		/// Mode 0 resets the pins to inputs, which the board's pull-ups hold high.
		/// </summary>
		public FT_STATUS SetBitMode(byte Mask, byte BitMode)
		{
			if ( !m_IsOpen ) return FT_STATUS.FT_DEVICE_NOT_OPENED;
			if ( BitMode == 0x20 ) {
				m_Pins = (byte)((Mask & (Mask >> 4) & 0x0F) | (~(Mask >> 4) & 0x0F));
			} else if ( BitMode == 0x00 ) {
				m_Pins = 0x0F;
			} else {
				return FT_STATUS.FT_INVALID_PARAMETER;
			}
			using ( FileStream cbus = new FileStream(Port + ".cbus", FileMode.Append, FileAccess.Write) ) {
				cbus.WriteByte(m_Pins);
			}
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS GetPinStates(ref byte BitMode)
		{
			if ( !m_IsOpen ) return FT_STATUS.FT_DEVICE_NOT_OPENED;
			BitMode = m_Pins;
			return FT_STATUS.FT_OK;
		}

		/// <summary>
		/// The bridge leaves the bus and enumerates again, loading its settings from the EEPROM.
		/// </summary>
		public FT_STATUS CyclePort()
		{
			if ( !m_IsOpen ) return FT_STATUS.FT_DEVICE_NOT_OPENED;
			m_ActiveControl = LoadEEPROM()[5];
			m_IsOpen = false;
			return FT_STATUS.FT_OK;
		}
	}
}
