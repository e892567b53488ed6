using System;
using System.Text;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A phone number as a logger or the SMS service gives it ("07700 900123", "+447700900123"), and in the
	/// local form the sites are stored under.
	/// </summary>
	public class PhoneNumber
	{
		//----------------------------------------------------------------
		private const string cfHomeCountryCode = "44";
		private const string cfTrunkPrefix = "0";
		private string m_sOriginalNumber;
		private string m_sNumber;

		//----------------------------------------------------------------
		/// <param name="a_sNumber">the number; spaces, dashes and brackets are dropped, "00" becomes "+"</param>
		public PhoneNumber(string a_sNumber)
		{
			m_sOriginalNumber = a_sNumber ?? "";
			StringBuilder objDigits = new StringBuilder();
			foreach (char c in m_sOriginalNumber)
			{
				if (char.IsDigit(c) || (c == '+' && objDigits.Length == 0))
				{
					objDigits.Append(c);
				}
			}
			m_sNumber = objDigits.ToString();
			if (m_sNumber.StartsWith("00"))
			{
				m_sNumber = "+" + m_sNumber.Substring(2);
			}
		}

		//----------------------------------------------------------------
		/// <summary>The number as it was given.</summary>
		public string OriginalNumber
		{
			get { return m_sOriginalNumber; }
		}

		//----------------------------------------------------------------
		/// <summary>A number of the home country with its trunk prefix ("+447700900123" gives "07700900123"); others unchanged.</summary>
		public string LocalNumber
		{
			get
			{
				if (m_sNumber.StartsWith("+" + cfHomeCountryCode))
				{
					return cfTrunkPrefix + m_sNumber.Substring(cfHomeCountryCode.Length + 1);
				}
				return m_sNumber;
			}
		}

		//----------------------------------------------------------------
		public override string ToString()
		{
			return m_sOriginalNumber;
		}
	}
}
