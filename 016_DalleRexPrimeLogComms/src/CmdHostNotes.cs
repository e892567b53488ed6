/*
 * Maps a notes string onto block HOST_NOTES. SetCommand writes up to 59 characters at offsets
 * 0–58, plus a zero at 59, before the base builds the packet. After a good read reply, Decode
 * reads offsets 0–58 up to the first zero byte.
 */
using System;

namespace DalleRex.PrimeLogComms
{
	public class CmdHostNotes : CmdHostInfo
	{
		private string m_strNotes = "";

		public string Notes
		{
			get { return m_strNotes; }
			set { m_strNotes = value; }
		}

		public CmdHostNotes()
		{
			Index = enHostBlock.HOST_NOTES;
		}

		internal override byte[] SetCommand(CmdAddress commandAdd)
		{

			StringToByteArray(m_strNotes, 0, 59);

			return base.SetCommand(commandAdd);
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
				m_strNotes = ByteArrayToString(0, 59);

			return enResponse;
		}
	}
}
