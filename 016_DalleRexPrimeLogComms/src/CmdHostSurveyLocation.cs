/*
 * Holds three text fields in block HOST_SURVEYLOCATION. DMA uses offsets 0–34 with its terminator
 * at 35. East uses 36–46 with its terminator at 47. North uses 48–58 with its terminator at 59.
 * SetCommand writes them before the base builds the packet. Decode reads them after the base has
 * copied the payload.
 */
using System;

namespace DalleRex.PrimeLogComms
{
	public class CmdHostSurveyLocation : CmdHostInfo
	{
		private string m_strDMA = "";
		private string m_strGridRefEast = "";
		private string m_strGridRefNorth = "";

		public string DMA
		{
			get { return m_strDMA; }
			set { m_strDMA = value; }
		}

		public string GridRefEast
		{
			get { return m_strGridRefEast; }
			set { m_strGridRefEast = value; }
		}

		public string GridRefNorth
		{
			get { return m_strGridRefNorth; }
			set { m_strGridRefNorth = value; }
		}

		public CmdHostSurveyLocation()
		{
			Index = enHostBlock.HOST_SURVEYLOCATION;
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
			{
				m_strDMA = ByteArrayToString(0, 35);
				m_strGridRefEast = ByteArrayToString(36, 47);
				m_strGridRefNorth = ByteArrayToString(48, 59);
			}

			return enResponse;
		}

		internal override byte[] SetCommand(CmdAddress commandAdd)
		{
			// Each field's terminator lands on the byte just before the next field starts, so
			// writing them in this order leaves no overlap.
			StringToByteArray(m_strDMA, 0, 35);
			StringToByteArray(m_strGridRefEast, 36, 47);
			StringToByteArray(m_strGridRefNorth, 48, 59);

			return base.SetCommand(commandAdd);
		}
	}
}
