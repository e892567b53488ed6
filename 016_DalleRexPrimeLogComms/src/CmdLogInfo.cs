/*
 * Decodes the logger information reply into software and hardware version bytes, a 16-bit option
 * word and a serial number. The option word in turn yields the modem type, a channel code and an
 * 8-bit transducer flag. Decode reads bytes 0, 1, 3 and 4 through GetByte, the options from 5–6
 * and the serial number from 7–10. SoftwareVersion, HardwareVersion and the channel totals are
 * computed from the stored fields on each get. CmdMemAllocation, in the same file, reads four
 * 32-bit memory totals from a separate reply.
 */
using System;
using DalleRex.CommonLib;

namespace DalleRex.PrimeLogComms
{
	public class CmdLogInfo : Command
	{
		private byte m_bytSwVer;
		private byte m_bytHwVer;
		private uint m_untOptions;
		private uint m_untSerialNo;
		private enModemType m_enModemType;
		/// <summary>
		/// Stays −1 until a reply is decoded, and GetTotalChannels maps −1 to 0.
		/// </summary>
		private int m_intChannels = -1;
		private bool m_bIs8Bit;
		private CmdRam m_objCmdRam = new CmdRam();
        public const int V12_NVR_RESET = 64813;
        public const int V24_NVR_RESET = 64815;

		public double SoftwareVersion
		{
			get { return GetVersion(m_bytSwVer); }
		}

        public double HardwareVersion
        {
			get { return GetVersion(m_bytHwVer); }
        }

        public byte HWByte
        {
            get { return m_bytHwVer;  }
        }

        public byte SWByte
        {
            get { return m_bytSwVer;  }
        }

		public uint Options
		{
			get { return m_untOptions; }
		}

		public uint SerialNo
		{
			get { return m_untSerialNo; }
		}

		public enModemType ModemType
		{
			get { return m_enModemType; }
		}

		public bool IsInternal
		{
			// Bit 8 of the option word.
			get { return ((m_untOptions & 0x100) != 0); }
		}

		public bool Is8BitTransducer
		{
			get { return m_bIs8Bit; }
		}

		public int TotalDigitalChannels
		{
			get { return GetTotalChannels(true); }
		}

		public int TotalAnalogueChannels
		{
			get { return GetTotalChannels(false); }
		}

        private byte addressZero;

        public byte AddressZero
        {
            get { return addressZero; }
            set { addressZero = value; }
        }
        
        private byte addressOne;

        public byte AddressOne
        {
            get { return addressOne; }
            set { addressOne = value; }
        }
		
		public CmdLogInfo()
			:
			base(CommandByte.Read_Logger_Information, CommandByte.Set_Clear_Logging_Memory)
		{
			setcommandLength = 3;
			readcommandLength = 3;
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
			{
				AddressZero = GetByte(0);
				AddressOne = GetByte(1);

				m_bytSwVer = GetByte(3);
				m_bytHwVer = GetByte(4);
				AddOptions();
				AddSerialNo();							
			}

			return enResponse;
		}

		private void AddOptions()
		{
			// Options = MSB + LSB

			m_untOptions = GetByte(5);
			// Byte 5 is the low byte and byte 6 the high byte. For example, 0x34 and 0x01 give
			// 0x0134: modem type (0x134 >> 4) & 3 = 3, channel code 4, bit 0x80 clear so not
			// 8-bit, and bit 0x100 set so IsInternal is true.
			m_untOptions |= Convert.ToUInt16(GetByte(6) << 8);	

			m_enModemType = (enModemType)((m_untOptions >> 4) & 0x03);
			m_intChannels = Convert.ToInt16(m_untOptions & 0x0F); 
			m_bIs8Bit = ((m_untOptions & 0x80) != 0);
		}

		private void AddSerialNo()
		{
			// Builds the serial number with byte 10 as most significant down to byte 7 as least.
			// For example, bytes 7–10 = 0x01, 0x02, 0, 0 give 0x0201 = 513.
			m_untSerialNo = GetByte(10);
			m_untSerialNo <<= 8;
			m_untSerialNo |= GetByte(9);
			m_untSerialNo <<= 8;
			m_untSerialNo |= GetByte(8);
			m_untSerialNo <<= 8;
			m_untSerialNo |= GetByte(7);

		}

		/// <summary>
		/// Channel code 0 gives one digital and no analogue channel, code 1 the reverse, code 2 one
		/// of each, 3 two of each, and 4 four of each. Any other code, including the undecoded −1,
		/// gives 0.
		/// </summary>
		private int GetTotalChannels(bool digital)
		{
            switch (m_intChannels)
            {
                case 0:
                    if (digital)
                        return 1;
                    else
                        return 0;
                case 1:
                    if (digital)
                        return 0;
                    else
                        return 1;
                case 2:
                    return 1;
                case 3:
                    return 2;
                case 4:
                    return 4;
                default:
                    return 0;
            }
        }

		/// <summary>
		/// The high nibble becomes the whole part and the low nibble the decimal digit. For
		/// example, 0x23 formats as "2.3" and parses to 2.3 using the NumberFormat from
		/// LanguageConversion.
		/// </summary>
		private double GetVersion(byte version)
		{
			LanguageConversion language = new LanguageConversion();

			int intBaseValue = version >> 4;
			int intRemainder = version & 0x0F;

			return double.Parse(String.Format("{0}.{1}", intBaseValue, intRemainder), language.NumberFormat);
		}
    }

	/// <summary>
	/// Reads the logger's memory allocation as four 32-bit totals. Its set command uses a fixed
	/// length of 3.
	/// </summary>
	public class CmdMemAllocation : Command
	{
		private uint m_ulTotalMem;
		private uint m_ulLoggingMem;
		private uint m_ulEventMem;
		private uint m_ulHostInfo;

		public uint TotalMem
		{
			get { return m_ulTotalMem; }
			set { m_ulTotalMem = value; }
		}

		public uint LoggingMem
		{
			get { return m_ulLoggingMem; }
			set { m_ulLoggingMem = value; }
		}

		public uint EventMem
		{
			get { return m_ulEventMem; }
			set { m_ulEventMem = value; }
		}

		public uint HostInfo
		{
			get { return m_ulHostInfo; }
			set { m_ulHostInfo = value; }
		}

		public CmdMemAllocation()
			: base(CommandByte.Read_Current_Memory_Allocation, CommandByte.Set_Dial_Out_Condition)
		{
			setcommandLength = 3; 
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
			{
				int intStartIndex = 3;

				// Four UInt32 values in machine byte order at reply offsets 3, 7, 11 and 15.
				m_ulTotalMem = BitConverter.ToUInt32(receivebuffer, intStartIndex);
				intStartIndex += 4;
				m_ulLoggingMem = BitConverter.ToUInt32(receivebuffer, intStartIndex);
				intStartIndex += 4;
				m_ulEventMem = BitConverter.ToUInt32(receivebuffer, intStartIndex);
				intStartIndex += 4;
				m_ulHostInfo = BitConverter.ToUInt32(receivebuffer, intStartIndex);
			}
			return enResponse;
		}

		public uint Availablememory()
		{
			// Unsigned subtraction. Under default unchecked arithmetic, a sum larger than TotalMem
			// wraps around to a large value.
			return (TotalMem - (EventMem + HostInfo + LoggingMem));
		}
	}
}
