using System;

namespace DalleRex.PrimeLogComms
{
	public class CmdHostSiteInfo : CmdHostInfo
	{
		// This will be used to distinguish if the file has been updated or not
		public static byte VERSION = 2;

		/// <summary>
		/// The site name field is 33 bytes, 32 characters plus a terminator.
		/// </summary>
		private char[] m_chrSiteName = new char[33];
		private char[] m_chrPhoneNumber = new char[18];

		private char m_chrSevenHalfMinLogD1;
		private char m_chrSevenHalfMinLogA1;
		private char m_chrSevenHalfMinLogD2;
		private char m_chrSevenHalfMinLogA2;
		private char m_chrSevenHalfMinLogD3;
		private char m_chrSevenHalfMinLogA3;
		private char m_chrSevenHalfMinLogD4;
		private char m_chrSevenHalfMinLogA4;
		private short m_Version;
		int m_intHostSiteInfoSize;

		public string SiteName
		{
			get { return new string(m_chrSiteName).Trim('\0'); }
			set { m_chrSiteName = value.ToCharArray(); }
		}

		public string PhoneNumber
		{
			get { return new string(m_chrPhoneNumber).Trim('\0'); }
			set { m_chrPhoneNumber = value.ToCharArray(); }
		}

		public short Version
		{
			get { return m_Version; }
			set { m_Version = value; }
		}

		// This determines if the archive file found is a compression archive or a PW archive
		public bool ProgrammedByPW
		{
			// Blocks written before the version byte read zero here, so any positive version marks
			// the newer layout.
			get { return Version > 0; }
		}

		public CmdHostSiteInfo()
		{
			m_Version = VERSION;	// New VERSION for site info block

			Index = enHostBlock.HOST_SITE;

			for (int i = 0; i < 33; i++)
			{
				if (i < m_chrSiteName.Length)
					m_chrSiteName[i] = '\0';

				if (i < m_chrPhoneNumber.Length)
					m_chrPhoneNumber[i] = '\0';
			}
			// 33 + 7 + 18 + 2 = 60, matching the host block size.
			m_intHostSiteInfoSize = m_chrSiteName.Length + 7 + m_chrPhoneNumber.Length + 2;
		}

		public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
		{
			RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);
	 
			if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
				Update(m_bytData);

			return enResponse;
		}

		internal override byte[] SetCommand(CmdAddress commandAdd)
		{

			Int32 intLoop;

			intLoop = 32;

			// The name gets bytes 0 to 31, and its terminator can land at 32.
			StringToByteArray(SiteName, 0, intLoop++);

			// Pad the space surrounding the Site Name, which is 32 characters in length with \0's
			// to keep all length information on fields available should we need to introduce futher
			// versioning at some point.
			for (intLoop = 0; intLoop < 8; intLoop++)
				m_bytData[intLoop + 33] = Convert.ToByte('\0');

			// Offset 41 holds the layout version; the phone number follows from 42.
			m_bytData[41] = VERSION; // This byte determines file version

			// The phone number is cut to 17 characters, bytes 42 to 58.
			StringToByteArray(PhoneNumber, 42, 59);

			return base.SetCommand(commandAdd);

		}

		private bool Update(byte[] data)
		{

			// The setter can replace these arrays with other lengths, so the 33-byte name field
			// is restored before the copy.
			m_chrSiteName = new char[33];
			for (Int32 i = 0; i < m_chrSiteName.Length; i++)
				m_chrSiteName[i] = Convert.ToChar(data[i]);

			// old versions didn't have a version number - problem defining a boolean for backward compatability
			// as the site name previously was 33 characters - this version number now makes 42 the new 0 index in the
			// array as well as yielding 0 inly for backword compatability - bit awkward but it will do.
			m_Version = Convert.ToInt16(data[41]);

            Int32 intLoop = 0;

            // Copies exactly 17 bytes into a fresh 18-character array.
            m_chrPhoneNumber = new char[18];
            for (Int32 i = 42; i < 59; i++)
            {
                m_chrPhoneNumber[intLoop++] = Convert.ToChar(data[i]);
            }

			return true;
		}

		public void CopyToByteArray(ref byte[] a_bytDest)
		{
			for (Int32 i = 0; i < m_chrSiteName.Length; i++)
				a_bytDest[i] = Convert.ToByte(m_chrSiteName[i]);
			a_bytDest[m_chrSiteName.Length + 0] = Convert.ToByte(m_chrSevenHalfMinLogD1);
            a_bytDest[m_chrSiteName.Length + 1] = Convert.ToByte(m_chrSevenHalfMinLogA1);
            a_bytDest[m_chrSiteName.Length + 2] = Convert.ToByte(m_chrSevenHalfMinLogD2);
            a_bytDest[m_chrSiteName.Length + 3] = Convert.ToByte(m_chrSevenHalfMinLogA2);
			a_bytDest[m_chrSiteName.Length + 4] = Convert.ToByte(m_chrSevenHalfMinLogD3);
			a_bytDest[m_chrSiteName.Length + 5] = Convert.ToByte(m_chrSevenHalfMinLogA3);
			a_bytDest[m_chrSiteName.Length + 6] = Convert.ToByte(m_chrSevenHalfMinLogD4);
			a_bytDest[m_chrSiteName.Length + 7] = Convert.ToByte(m_chrSevenHalfMinLogA4);
			a_bytDest[m_chrSiteName.Length + 8] = Convert.ToByte(m_Version);
			for (Int32 i = 0; i < m_chrPhoneNumber.Length; i++)
				a_bytDest[m_chrSiteName.Length + 9 + i] = Convert.ToByte(m_chrPhoneNumber[i]);
		}
	}
}
