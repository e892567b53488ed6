using System;
using System.Globalization;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// The fixed culture of the loggers' protocols and files: '.' as the decimal point and day/month/year dates,
	/// whatever the culture of the machine.
	/// </summary>
	public class LanguageConversion
	{
		//----------------------------------------------------------------
		private NumberFormatInfo m_objNumberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
		private DateTimeFormatInfo m_objDateTimeFormat = (DateTimeFormatInfo)new CultureInfo("en-GB").DateTimeFormat.Clone();

		//----------------------------------------------------------------
		public NumberFormatInfo NumberFormat
		{
			get { return m_objNumberFormat; }
		}

		//----------------------------------------------------------------
		public DateTimeFormatInfo DateTimeFormat
		{
			get { return m_objDateTimeFormat; }
		}
	}
}
