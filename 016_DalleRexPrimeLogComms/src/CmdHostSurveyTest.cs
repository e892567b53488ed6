/*
 * Holds a test name at payload offsets 0–28 (zero byte at 29) and a node string at 30–58 (zero
 * byte at 59), in block HOST_SURVEYTEST_NODE. SetCommand writes both before the base packet is
 * built. Decode reads both after a good read reply.
 */
using System;

namespace DalleRex.PrimeLogComms
{
	public class CmdHostSurveyTest : CmdHostInfo
	{
		private string m_strTestName = "";

		private string m_strNode = "";

		public string TestName
		{
			get { return m_strTestName; }
			set { m_strTestName = value; }
		}

		public string Node
		{
			get { return m_strNode; }
			set { m_strNode = value; }
		}

		public CmdHostSurveyTest()
		{
			Index = enHostBlock.HOST_SURVEYTEST_NODE;
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
			{
				m_strTestName = ByteArrayToString(0, 29);
				m_strNode = ByteArrayToString(30, 59);
			}

			return enResponse;
		}

		internal override byte[] SetCommand(CmdAddress commandAdd)
		{

			StringToByteArray(m_strTestName, 0, 29);
			StringToByteArray(m_strNode, 30, 59);

			return base.SetCommand(commandAdd);
		}
	}
}
