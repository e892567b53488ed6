using System;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// A stored reference from a derived site to one of its source flows: the site and name of the logging function,
	/// and whether it is added to (input) or taken from (output) the derived flow.
	/// </summary>
	public class LoggingFunctionSkeleton
	{
		//----------------------------------------------------------------
		/// <summary>
		/// The role of a flow. An input is summed into the derived flow (eTypeInput, eSumFlow and INPUT are one
		/// value); an output is taken from it (eTypeOutput, OUTPUT). eAll is the derived flow itself.
		/// </summary>
		public enum eType
		{
			eAll = 0,
			eTypeInput,
			eTypeOutput,

			eSumFlow = eTypeInput,
			INPUT = eTypeInput,
			OUTPUT = eTypeOutput,
		}

		//----------------------------------------------------------------
		public string m_SiteName;
		public string m_Name;
		/// <summary>The logging function in the database, or null when it is not there.</summary>
		public PWObject m_PWObject;
		public eType m_eType;

		//----------------------------------------------------------------
		/// <summary>Finds the logging function of that name under the site (or derived site) of that name.</summary>
		public LoggingFunctionSkeleton(DataBase a_objDataBase, string a_sSiteName, string a_sName, eType a_eType)
		{
			m_SiteName = a_sSiteName;
			m_Name = a_sName;
			m_eType = a_eType;
			PWObject objSite = a_objDataBase.FindSite(a_sSiteName);
			m_PWObject = objSite == null ? null : a_objDataBase.FindObject(a_sName, ObjectType.LoggingFunction, objSite, true);
		}
	}
}
