/*
 * Turns a 60-byte host data block into four analogue channel records, then a multipoint byte, four
 * scaled characters and three spare characters. Decode first lets CmdHostInfo.Decode copy the
 * reply payload into m_bytData. Only for a good read reply does Update then walk that buffer with
 * a running offset that the two private readers advance. The constructor sets Index to
 * HOST_SURVEYTEST_NODE, and the base class writes that block index into the request. If a
 * conversion fails, the error is written to the console and the fields filled before the failure
 * keep their new values.
 */
using System;

namespace DalleRex.PrimeLogComms
{
	public class CmdHostAnalogueInfo : CmdHostInfo
	{
		public const int ANALOGUE_INFO_OLD = 2;

		/// <summary>
		/// The constructor fills all four slots, so Update can set channel fields without creating
		/// channels first.
		/// </summary>
		private AnaChannel[] m_objAnalogue = new AnaChannel[4];

		private byte m_bytMultiPoint;

		private char[] m_chrScaled = new char[4];

		private char[] m_chrSpare = new char[3];

		private int m_intBlockNumber;

		public AnaChannel[] Analogue
		{
			get { return m_objAnalogue; }
			set { m_objAnalogue = value; }
		}

		public byte MultiPoint
		{
			get { return m_bytMultiPoint; }
			set { m_bytMultiPoint = value; }
		}

		public char[] Scaled
		{
			get { return m_chrScaled; }
			set { m_chrScaled = value; }
		}

		public char[] Spare
		{
			get { return m_chrSpare; }
			set { m_chrSpare = value; }
		}

		public int BlockNumber
		{
			get { return m_intBlockNumber; }
			set { m_intBlockNumber = value;  }
		}

		public byte[] Data
		{
			get { return m_bytData; }
		}

		public CmdHostAnalogueInfo()
		{
			Index = enHostBlock.HOST_SURVEYTEST_NODE;

			for (int i = 0; i < m_objAnalogue.Length; i++)
				m_objAnalogue[i] = new AnaChannel();
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);
			// Write replies and failed replies leave the channel data untouched.
			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
				Update(m_bytData);

			return enResponse;
		}

		private void Update(byte[] data)
		{
			try
			{
				int i = 0;

				// Each channel takes 13 bytes: a sensor byte, a 4-byte float range and four 2-byte
				// shorts. So channel 0 uses offsets 0–12, channel 1 starts at 13 and channel 3
				// ends at 51.
				m_objAnalogue[0].Sensor = data[i++];
				m_objAnalogue[0].Range = ByteArrayToFloat(data, ref i);
				m_objAnalogue[0].Calib = ByteArrayToShort(data, ref i);
				m_objAnalogue[0].ZeroReading = ByteArrayToShort(data, ref i);
				m_objAnalogue[0].NonLinear = ByteArrayToShort(data, ref i);
				m_objAnalogue[0].GroundLevel = ByteArrayToShort(data, ref i);

				m_objAnalogue[1].Sensor = data[i++];
				m_objAnalogue[1].Range = ByteArrayToFloat(data, ref i);
				m_objAnalogue[1].Calib = ByteArrayToShort(data, ref i);
				m_objAnalogue[1].ZeroReading = ByteArrayToShort(data, ref i);
				m_objAnalogue[1].NonLinear = ByteArrayToShort(data, ref i);
				m_objAnalogue[1].GroundLevel = ByteArrayToShort(data, ref i);

				m_objAnalogue[2].Sensor = data[i++];
				m_objAnalogue[2].Range = ByteArrayToFloat(data, ref i);
				m_objAnalogue[2].Calib = ByteArrayToShort(data, ref i);
				m_objAnalogue[2].ZeroReading = ByteArrayToShort(data, ref i);
				m_objAnalogue[2].NonLinear = ByteArrayToShort(data, ref i);
				m_objAnalogue[2].GroundLevel = ByteArrayToShort(data, ref i);

				m_objAnalogue[3].Sensor = data[i++];
				m_objAnalogue[3].Range = ByteArrayToFloat(data, ref i);
				m_objAnalogue[3].Calib = ByteArrayToShort(data, ref i);
				m_objAnalogue[3].ZeroReading = ByteArrayToShort(data, ref i);
				m_objAnalogue[3].NonLinear = ByteArrayToShort(data, ref i);
				m_objAnalogue[3].GroundLevel = ByteArrayToShort(data, ref i);

				// After 4 × 13 bytes, the multipoint byte sits at offset 52.
				m_bytMultiPoint = data[i++];

				int j = 0;

				// The loop bound is taken from the count filled, so Scaled follows the multipoint
				// byte wherever the earlier fields end.
				while (j < m_chrScaled.Length)
				{
					// Scaled fills offsets 53–56 and Spare fills 57–59. This ends exactly on the
					// last byte of the 60-byte payload.
					m_chrScaled[j++] = Convert.ToChar(data[i++]);
				}

				j = 0;

				// Spare is expected to follow Scaled.
				while (j < m_chrSpare.Length)
				{
					m_chrSpare[j++] = Convert.ToChar(data[i++]);
				}

			}
			catch (Exception e)
			{
				// Reaching here means a read ran past the buffer or a conversion threw. Channels
				// already assigned keep their new values.
				System.Console.WriteLine("Error trying to convert old analogue data! :");
				System.Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// BitConverter uses the machine's byte order. The ref offset moves on by 2, so the next
		/// read in Update starts right after this field.
		/// </summary>
		private short ByteArrayToShort(byte[] a_bytSource, ref int a_intStartIndex)
		{
			short s = BitConverter.ToInt16( a_bytSource, a_intStartIndex );
			a_intStartIndex += 2;
			return s;
		}

		/// <summary>
		/// Same pattern for a 4-byte float: the offset moves on by 4.
		/// </summary>
		private float ByteArrayToFloat(byte[] a_bytSource, ref int a_intStartIndex)
		{
			float f = BitConverter.ToSingle(a_bytSource, a_intStartIndex);
			a_intStartIndex += 4;
			return f;
		}
	}
}
