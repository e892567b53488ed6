using System;

namespace DalleRex.CommonData
{
	/// <summary>
	/// What every node of the object tree has: its name, kind, and the details of the logger it stands for.
	/// </summary>
	public class BasePWObject
	{
		//----------------------------------------------------------------
		protected string m_sName;
		protected ObjectType m_eDataObjectType;
		protected string m_sPhoneNumber = "";
		protected string m_sLoggerFamily = "";

		//----------------------------------------------------------------
		public BasePWObject(string a_sName, ObjectType a_eDataObjectType)
		{
			m_sName = a_sName;
			m_eDataObjectType = a_eDataObjectType;
		}

		//----------------------------------------------------------------
		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		//----------------------------------------------------------------
		public ObjectType DataObjectType
		{
			get { return m_eDataObjectType; }
		}

		//----------------------------------------------------------------
		/// <summary>The phone number of the logger at the site.</summary>
		public string PhoneNumber
		{
			get { return m_sPhoneNumber; }
			set { m_sPhoneNumber = value == null ? "" : value; }
		}

		//----------------------------------------------------------------
		/// <summary>The family of the logger at the site, such as "xilog".</summary>
		public string LoggerFamily
		{
			get { return m_sLoggerFamily; }
			set { m_sLoggerFamily = value == null ? "" : value; }
		}

		//----------------------------------------------------------------
		public override string ToString()
		{
			return m_sName;
		}
	}
}
