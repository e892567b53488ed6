/*
 * Abstract base for host data block commands. Each carries a block index and a fixed 60-byte
 * payload that derived classes fill before SetCommand or parse after Decode. A read request
 * carries only the index, from offset 4. A set request carries the index as two bytes, then all 60
 * payload bytes. On a good read reply, Decode takes the index from reply byte 3 and copies 60
 * bytes starting at reply offset 5. StringToByteArray and ByteArrayToString map text fields onto
 * fixed payload ranges that end with a zero byte.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalleRex.PrimeLogComms
{
	public abstract class CmdHostInfo : Command
	{
		public enum enHostBlock
		{
			HOST_SITE,
			HOST_NOTES,
			HOST_SURVEYTEST_NODE,
			HOST_SURVEYLOCATION,
			HOST_DIGITAL1A,
			HOST_DIGITAL1B,
			HOST_ANALOGUE1,
			HOST_DIGITAL2A,
			HOST_DIGITAL2B,
			HOST_ANALOGUE2,
			MAX_HOST_BLOCK
		};
		private CmdHostInfo.enHostBlock blockIndex;

		private int m_intHostInfoSize;

		// Max size:
		private const int m_intCmdHostDatMax = 60;
		/// <summary>
		/// Every host block uses this full 60-byte payload. Decode copies exactly this many bytes,
		/// so a reply must hold at least 65 bytes.
		/// </summary>
		internal byte[] m_bytData = new byte[m_intCmdHostDatMax];

		public CmdHostInfo.enHostBlock Index
		{
			get { return blockIndex; }
			set { blockIndex = value; }
		}

		public int HostInfoSize
		{
			get { return m_intHostInfoSize; }
			set { m_intHostInfoSize = value; }
		}


		public CmdHostInfo() :
			base(CommandByte.Read_Host_Data_Block, CommandByte.Set_Host_Data_Block)
		{
			// Zeroes the payload and sets HostInfoSize to 60.
			ResetObject();

			readcommandLength = 5;
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
			{
				int intSourceIndex = 3;

				// Only byte 3 is read as the index. The cast is not checked against the enum
				// range.
				blockIndex = (enHostBlock)receivebuffer[intSourceIndex];

				// Skips the two-byte index field, so payload data starts at reply offset 5.
				intSourceIndex += 2;

				Int32 intDestIndex = 0;

				for (int i = intSourceIndex; i < intSourceIndex + m_bytData.Length; i++)
					m_bytData[intDestIndex++] = receivebuffer[i];
			}

			return enResponse;
		}

		internal override byte[] ReadCommand(CmdAddress commandAdd)
		{
			int intStartIndex = 4;

			UIntToByte(ref intStartIndex, Convert.ToUInt16(blockIndex));

			return base.ReadCommand(commandAdd);
		}

		internal override byte[] SetCommand(CmdAddress commandAdd)
		{
			int intStartIndex = 4;

			// A UInt16 gives two bytes in machine order. The payload therefore starts at request
			// offset 6.
			byte[] bytIndex = BitConverter.GetBytes((UInt16)blockIndex);

			for (int i = 0; i < bytIndex.Length; i++)
				SetByte(intStartIndex++, bytIndex[i]);

			for (int i = 0; i < m_bytData.Length; i++)
				SetByte(intStartIndex++, m_bytData[i]);

			// 60 payload bytes + 5 gives a set length of 65.
			setcommandLength = m_bytData.Length + 5;

			return base.SetCommand(commandAdd);
		}

		public void ResetObject()
		{
			for (Int32 i = 0; i < m_intCmdHostDatMax; i++)
				m_bytData[i] = 0;

			m_intHostInfoSize = m_bytData.Length;
		}

		/// <summary>
		/// Reads bytes from the start index up to, but not including, the end index, and stops at
		/// the first zero byte. For example, (0, 59) examines offsets 0–58.
		/// </summary>
		internal string ByteArrayToString(Int32 a_intStartIndex, Int32 a_intEndIndex)
		{
			char[] chrStrBuffer = new char[a_intEndIndex - a_intStartIndex];

			for (Int32 i = 0; i < chrStrBuffer.Length; i++)
				chrStrBuffer[i] = Convert.ToChar(m_bytData[i + a_intStartIndex]);

			string strTemp = "";

			for (Int32 i = 0; i < chrStrBuffer.Length; i++)
			{
				if (chrStrBuffer[i] == '\0')
					break;

				strTemp += chrStrBuffer[i];
			}

			return strTemp;
		}

		/// <summary>
		/// Writes at most end − start characters, then a zero byte at the next position. For (0,
		/// 59) with a long string, characters go to 0–58 and the zero to 59. Convert.ToByte throws
		/// for a character above 255.
		/// </summary>
		internal void StringToByteArray(string a_strSource, int a_intStartIndex, int a_intEndIndex)
		{
			char[] chrStrBuffer = a_strSource.ToCharArray();

			Int32 intLoop = 0;

			while (intLoop < chrStrBuffer.Length && intLoop + a_intStartIndex < a_intEndIndex)
			{
				m_bytData[intLoop + a_intStartIndex] = Convert.ToByte(chrStrBuffer[intLoop]);
				intLoop++;
			}

			// The terminator is written even for an empty string, at the start index itself.
			m_bytData[intLoop + a_intStartIndex] = Convert.ToByte('\0');
		}

		// Common to both digital and analogue channels
		public static List<enHostBlock> DigitalChannelIndices = new List<enHostBlock>
		{
			enHostBlock.HOST_DIGITAL1A,
			enHostBlock.HOST_DIGITAL1B,
			enHostBlock.HOST_DIGITAL2A,
			enHostBlock.HOST_DIGITAL2B
		};

		public static List<enHostBlock> AnalogueChannelIndices = new List<enHostBlock>
		{
			enHostBlock.HOST_ANALOGUE1,
			enHostBlock.HOST_ANALOGUE2
		};
	}
}
