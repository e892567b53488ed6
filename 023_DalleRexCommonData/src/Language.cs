/*
 * Looks up named strings in the "DalleRex.CommonData.Language" resources of this assembly, through
 * one ResourceManager shared by every call.
 */
using System;
using System.Reflection;
using System.Resources;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The strings of DalleRex.CommonData.Language (interval unit names).
	/// </summary>
	internal static class Language
	{
		//----------------------------------------------------------------
		private static readonly ResourceManager m_objResourceManager = new ResourceManager("DalleRex.CommonData.Language", Assembly.GetExecutingAssembly());

		//----------------------------------------------------------------
		public static string GetString(string a_sName)
		{
			// ResourceManager.GetString uses the current UI culture and returns null for an
			// unknown name.
			return m_objResourceManager.GetString(a_sName);
		}
	}
}
