using System;
using System.Reflection;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The kind of a logging function (flow, pressure ...).
	/// </summary>
	[Serializable]
	public class LoggingFunctionType
	{
		//----------------------------------------------------------------
		private LoggingFunctionEnum m_eType;

		//----------------------------------------------------------------
		public LoggingFunctionType(LoggingFunctionEnum a_eType)
		{
			m_eType = a_eType;
		}

		//----------------------------------------------------------------
		public LoggingFunctionEnum LoggingFunctionEnum
		{
			get { return m_eType; }
		}

		//----------------------------------------------------------------
		public string Description
		{
			get { return ToString(false); }
		}

		//----------------------------------------------------------------
		public static explicit operator LoggingFunctionType(LoggingFunctionEnum a_eType)
		{
			return new LoggingFunctionType(a_eType);
		}

		//----------------------------------------------------------------
		public static implicit operator LoggingFunctionEnum(LoggingFunctionType a_objType)
		{
			return a_objType.m_eType;
		}

		//----------------------------------------------------------------
		/// <summary>The kind named by the text (its English name); throws LoggedDataException when none is.</summary>
		public static LoggingFunctionEnum Parse(string a_sText)
		{
			LoggingFunctionEnum eType;
			if (!TryParse(a_sText, out eType))
			{
				throw new LoggedDataException("Unknown logging function type: " + a_sText);
			}
			return eType;
		}

		//----------------------------------------------------------------
		/// <summary>As Parse; Undefined when no kind is named.</summary>
		public static LoggingFunctionEnum ParseNoException(string a_sText)
		{
			LoggingFunctionEnum eType;
			return TryParse(a_sText, out eType) ? eType : LoggingFunctionEnum.Undefined;
		}

		//----------------------------------------------------------------
		private static bool TryParse(string a_sText, out LoggingFunctionEnum a_eType)
		{
			a_eType = LoggingFunctionEnum.Undefined;
			if (a_sText == null)
			{
				return false;
			}
			string sText = a_sText.Trim();
			return Enum.TryParse(sText, true, out a_eType) && Enum.IsDefined(typeof(LoggingFunctionEnum), a_eType);
		}

		//----------------------------------------------------------------
		public override string ToString()
		{
			return ToString(true);
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The name of the kind (its first name, not an alias); the same in English and in the language of the program.
		/// </summary>
		public string ToString(bool a_bEnglish)
		{
			foreach (FieldInfo objField in typeof(LoggingFunctionEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if ((LoggingFunctionEnum)objField.GetValue(null) == m_eType)
				{
					return objField.Name;
				}
			}
			return m_eType.ToString();
		}
	}

	/// <summary>
	/// An error in logged data or in its description.
	/// </summary>
	public class LoggedDataException : Exception
	{
		public LoggedDataException(string a_sMessage)
			: base(a_sMessage)
		{
		}
	}
}
