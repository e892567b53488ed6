/*
 * Turns the 60-byte host data block into four digital channel records, a multipoint byte, a
 * combination byte and 22 spare characters. As in the analogue block, the base Decode copies the
 * payload into m_bytData. Update parses it only after a good read reply, and catches and prints
 * any conversion error. The constructor selects block HOST_NOTES.
 */
using System;

namespace DalleRex.PrimeLogComms
{
	public class CmdHostDigitalInfo : CmdHostInfo
	{
		public enum enDigApp { APP_FLOWMETER, APP_RAINGAUGE, APP_PUMP, APP_OVERFLOWSENSOR, APP_NOTSET };

		public const int DIGITAL_INFORMATION_OLD = 1;

		private DigChannel[] m_objDigital = new DigChannel[4];

		private byte m_bytMultiPoint;

		private byte m_bytCombination;

		private char[] m_chrSpare = new char[22];

		public DigChannel[] Digital
		{
			get { return m_objDigital; }
			set { m_objDigital = value;  }
		}

		public byte MultiPoint
		{
			get { return m_bytMultiPoint; }
			set { m_bytMultiPoint = value; }
		}

		public byte Combination
		{
			get { return m_bytCombination; }
			set { m_bytCombination = value; }
		}

		public char[] Spare
		{
			get { return m_chrSpare; }
			set { m_chrSpare = value; }
		}

		public byte[] Data
		{
			get { return m_bytData; }
		}

		public CmdHostDigitalInfo()
		{
			Index = enHostBlock.HOST_NOTES;

			for (int i = 0; i < m_objDigital.Length; i++ )
				m_objDigital[i] = new DigChannel();
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);
			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
				Update(m_bytData);

			return enResponse;
		}

		private void Update(byte[] data)
		{
			try
			{
				int i = 0;

				// Each channel takes 9 bytes: a sensor byte, then two 4-byte floats, calibration
				// and bypass calibration. The four channels cover offsets 0–35.
				m_objDigital[0].Sensor = data[i++];
				m_objDigital[0].Calib = BitConverter.ToSingle(data, i);
				i += 4;
				m_objDigital[0].ByPassCalib = BitConverter.ToSingle(data, i);
				i += 4;
				m_objDigital[1].Sensor = data[i++];
				m_objDigital[1].Calib = BitConverter.ToSingle(data, i);
				i += 4;
				m_objDigital[1].ByPassCalib = BitConverter.ToSingle(data, i);
				i += 4;
				m_objDigital[2].Sensor = data[i++];
				m_objDigital[2].Calib = BitConverter.ToSingle(data, i);
				i += 4;
				m_objDigital[2].ByPassCalib = BitConverter.ToSingle(data, i);
				i += 4;
				m_objDigital[3].Sensor = data[i++];
				m_objDigital[3].Calib = BitConverter.ToSingle(data, i);
				i += 4;
				m_objDigital[3].ByPassCalib = BitConverter.ToSingle(data, i);
				i += 4;

				// Multipoint sits at offset 36 and combination at 37.
				m_bytMultiPoint = data[i++];
				m_bytCombination = data[i++];

				int j = 0;

				// Here i already equals 38 (36 + 2). The explicit reset pins the spare field to
				// that offset.
				i = 38;

				// Copies offsets 38–59 into the 22 spare characters, ending on the last payload
				// byte.
				while (i < 38 + m_chrSpare.Length)
				{
					m_chrSpare[j++] = Convert.ToChar(data[i]);
					i++;
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine("Error trying to convert old digital data! :");
				System.Console.WriteLine(e.Message);
			}
		}
	}
}
