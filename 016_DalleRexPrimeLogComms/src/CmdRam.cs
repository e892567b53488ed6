/*
 * Reads or writes a block of logger RAM given by Address and Length. Both request kinds place the
 * address from offset 4, followed by the length byte. A set request then appends the data bytes
 * and takes the length Length + 8. A read request has a fixed length of 8. On a good read reply,
 * Decode copies Length bytes starting at reply offset 6. Update and LoggingMemoryBlockLink prepare
 * the fields for a following SetCommand.
 */
using System;

namespace DalleRex.PrimeLogComms
{
	public class CmdRam : Command
	{
		private uint m_ulAddress;
		private byte m_bytLen;
		private byte[] m_bytData = new byte[120];

		public uint Address
		{
			get { return m_ulAddress; }
			set { m_ulAddress = value; }
		}

		public byte Length
		{
			get { return m_bytLen; }
			set { m_bytLen = value; }
		}

		public byte[] Data
		{
			get { return m_bytData; }
		}

		public CmdRam()
			: base(CommandByte.Read_RAM, CommandByte.Set_RAM)
		{
			readcommandLength = 8; 

			for (int i = 0; i < 120; i++)
				m_bytData[i] = 0;
		}

		/// <summary>
		/// Prepares a one-byte write of zero at the given address.
		/// </summary>
		public void Update(int a_intAddress)
		{
            m_ulAddress = Convert.ToUInt32(a_intAddress);
			m_bytLen = Convert.ToByte(1);
			m_bytData[0] = Convert.ToByte(0);
		}

        public void LoggingMemoryBlockLink(short a_intBlock, short a_intNextBlockLink)
        {
            // Block addresses start at 65536 in steps of 2048. For example, block 3 gives 71680.
            // The link is stored low byte first.
            m_ulAddress = Convert.ToUInt32(65536 + (a_intBlock * 2048));
            m_bytLen = 2;
            m_bytData[0] = Convert.ToByte((a_intNextBlockLink & 0xFF));
            m_bytData[1] = Convert.ToByte((a_intNextBlockLink >> 8) & 0xFF);
        }

		internal override byte[] SetCommand(CmdAddress commandAdd)
		{
			int intStartIndex = 4;

			ULongToByte(ref intStartIndex, m_ulAddress);

			SetByte(intStartIndex++, m_bytLen);

			// Length must not exceed the 120-byte Data buffer, or indexing throws.
			for (int i = 0; i < m_bytLen; i++)
				SetByte(intStartIndex++, m_bytData[i]);

			// For example, a 2-byte write gives a set length of 10.
			setcommandLength = m_bytLen + 8;

			return base.SetCommand(commandAdd);

		}

		internal override byte[] ReadCommand(CmdAddress commandAdd)
		{
			int intStartIndex = 4;

			ULongToByte(ref intStartIndex, m_ulAddress);

			SetByte(intStartIndex++, m_bytLen);

			return base.ReadCommand(commandAdd);
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
			{
				int intSourceIndex = 6;

				// Reads as many bytes as Length held when the request was built, so Length must
				// not change between ReadCommand and Decode.
				for (int i = 0; i < m_bytLen; i++)
					m_bytData[i] = receivebuffer[intSourceIndex++];
			}
			return enResponse;
		}
	}
}
