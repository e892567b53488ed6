using System;
using System.Collections.Generic;
using System.Text;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A phone number in local form ("07700 900123") or international form ("+447700900123", "00447700900123"),
	/// read against a home country (SelectedDialingCode) to give either form.
	/// </summary>
	public class PhoneNumber
	{
		//----------------------------------------------------------------
		private static readonly DialingCodeList m_objDialingCodesList = new DialingCodeList();
		private string m_sOriginalNumber;
		private string m_sNumber;
		private DialingCode m_objSelectedDialingCode;

		//----------------------------------------------------------------
		/// <param name="a_sNumber">the number; spaces, dashes and brackets are dropped</param>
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
			m_objSelectedDialingCode = m_objDialingCodesList.GetDialingCode("United_Kingdom");
		}

		//----------------------------------------------------------------
		/// <summary>The number as it was given.</summary>
		public string OriginalNumber
		{
			get { return m_sOriginalNumber; }
		}

		//----------------------------------------------------------------
		/// <summary>The countries' dialing codes.</summary>
		public static DialingCodeList DialingCodesList { get { return m_objDialingCodesList; } }

		//----------------------------------------------------------------
		/// <summary>The home country: local numbers are read as numbers of this country.</summary>
		public DialingCode SelectedDialingCode
		{
			get { return m_objSelectedDialingCode; }
			set { m_objSelectedDialingCode = value; }
		}

		//----------------------------------------------------------------
		public bool IsInternational { get { return m_sNumber.StartsWith("+"); } }

		//----------------------------------------------------------------
		/// <summary>The country code of the number: the code it starts with, else the home country's.</summary>
		public string CountryCode
		{
			get
			{
				if (IsInternational)
				{
					DialingCode objCode = m_objDialingCodesList.FindByNumber(m_sNumber.Substring(1));
					if (objCode != null)
					{
						return objCode.Code;
					}
				}
				return m_objSelectedDialingCode.Code;
			}
		}

		//----------------------------------------------------------------
		/// <summary>"+" country code and number: a local number loses the home country's trunk prefix.</summary>
		public string InternationalNumber
		{
			get
			{
				if (IsInternational)
				{
					return m_sNumber;
				}
				string sNumber = m_sNumber;
				if (m_objSelectedDialingCode.TrunkPrefix.Length > 0 && sNumber.StartsWith(m_objSelectedDialingCode.TrunkPrefix))
				{
					sNumber = sNumber.Substring(m_objSelectedDialingCode.TrunkPrefix.Length);
				}
				return "+" + m_objSelectedDialingCode.Code + sNumber;
			}
		}

		//----------------------------------------------------------------
		/// <summary>A number of the home country with its trunk prefix; a number of another country stays international.</summary>
		public string LocalNumber
		{
			get
			{
				if (IsInternational && m_sNumber.StartsWith("+" + m_objSelectedDialingCode.Code))
				{
					return m_objSelectedDialingCode.TrunkPrefix + m_sNumber.Substring(m_objSelectedDialingCode.Code.Length + 1);
				}
				return m_sNumber;
			}
		}
	}

	/// <summary>
	/// A country's international dialing code and trunk prefix (the digits that start its local numbers).
	/// </summary>
	public class DialingCode
	{
		//----------------------------------------------------------------
		private string m_sCountry;
		private string m_sCode;
		private string m_sTrunkPrefix;

		//----------------------------------------------------------------
		public DialingCode(string a_sCountry, string a_sCode, string a_sTrunkPrefix)
		{
			m_sCountry = a_sCountry;
			m_sCode = a_sCode;
			m_sTrunkPrefix = a_sTrunkPrefix;
		}

		//----------------------------------------------------------------
		public string Country { get { return m_sCountry; } }
		public string Code { get { return m_sCode; } }
		public string TrunkPrefix { get { return m_sTrunkPrefix; } }
	}

	/// <summary>
	/// The dialing codes by country name (the setting DialingCode/Country, such as "United_Kingdom").
	/// </summary>
	public class DialingCodeList : List<DialingCode>
	{
		//----------------------------------------------------------------
		public DialingCodeList()
		{
			Add(new DialingCode("United_Kingdom", "44", "0"));
			Add(new DialingCode("Ireland", "353", "0"));
			Add(new DialingCode("France", "33", "0"));
			Add(new DialingCode("Germany", "49", "0"));
			Add(new DialingCode("Netherlands", "31", "0"));
			Add(new DialingCode("Belgium", "32", "0"));
			Add(new DialingCode("Spain", "34", ""));
			Add(new DialingCode("Portugal", "351", ""));
			Add(new DialingCode("Italy", "39", ""));
			Add(new DialingCode("Denmark", "45", ""));
			Add(new DialingCode("Sweden", "46", "0"));
			Add(new DialingCode("Norway", "47", ""));
			Add(new DialingCode("Poland", "48", ""));
			Add(new DialingCode("United_States", "1", "1"));
			Add(new DialingCode("Australia", "61", "0"));
			Add(new DialingCode("New_Zealand", "64", "0"));
			Add(new DialingCode("South_Africa", "27", "0"));
			Add(new DialingCode("India", "91", "0"));
			Add(new DialingCode("China", "86", "0"));
			Add(new DialingCode("Hong_Kong", "852", ""));
			Add(new DialingCode("Singapore", "65", ""));
			Add(new DialingCode("Malaysia", "60", "0"));
			Add(new DialingCode("United_Arab_Emirates", "971", "0"));
		}

		//----------------------------------------------------------------
		/// <summary>The dialing code of the country, else that of the United Kingdom.</summary>
		public DialingCode GetDialingCode(string a_sCountry)
		{
			DialingCode objCode = Find(delegate(DialingCode c) { return string.Equals(c.Country, a_sCountry, StringComparison.OrdinalIgnoreCase); });
			return objCode ?? this[0];
		}

		//----------------------------------------------------------------
		/// <summary>The dialing code that the international digits (without "+") start with, or null.</summary>
		public DialingCode FindByNumber(string a_sDigits)
		{
			DialingCode objFound = null;
			foreach (DialingCode objCode in this)
			{
				if (a_sDigits.StartsWith(objCode.Code) && (objFound == null || objCode.Code.Length > objFound.Code.Length))
				{
					objFound = objCode;
				}
			}
			return objFound;
		}
	}
}
